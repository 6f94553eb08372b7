using System;
using Xunit;

namespace Backend.Tests
{
	public class CorrelationTests
	{
		[Fact]
		public void ManufacturerCorrelationGivesBackTheQueueId()
		{
			string order = Guid.NewGuid().ToString();
			int open = Databases.OpenConnections();
			Man_SendPO.Correlation correlation = new Man_SendPO.Correlation();
			correlation.CreateCorrelationInfo("instance-1", "queue-7", order);
			Assert.Equal("queue-7", correlation.RetrieveCorrelationInfo(order));
			Assert.Equal("", correlation.RetrieveCorrelationInfo(Guid.NewGuid().ToString()));
			// Each call hands its connection back to the pool, which keeps one at the most.
			Assert.InRange(Databases.OpenConnections(), 0, open + 1);
		}

		/// <summary>Runs CommonLib's Correlation in an AppDomain whose config is this assembly's App.config, as a
		/// program's own config would be: in the domain the other tests share, Mono at times lost those settings.</summary>
		public class CommonLibCorrelation : MarshalByRefObject
		{
			public string[] CreateAndRetrieve(string order)
			{
				CommonLib.Database.Correlation correlation = new CommonLib.Database.Correlation();
				correlation.CreateCorrelationInfo("instance-2", "queue-9", order);
				return new string[] { correlation.RetrieveCorrelationInfo(order), correlation.RetrieveCorrelationInfo(null) };
			}
		}

		[Fact]
		public void CommonLibCorrelationGivesBackTheQueueId()
		{
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			setup.ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
			AppDomain program = AppDomain.CreateDomain("CommonLib", null, setup);
			try
			{
				CommonLibCorrelation correlation = (CommonLibCorrelation)program.CreateInstanceAndUnwrap(
					typeof(CommonLibCorrelation).Assembly.FullName, typeof(CommonLibCorrelation).FullName);
				int open = Databases.OpenConnections();
				Assert.Equal(new string[] { "queue-9", "" }, correlation.CreateAndRetrieve(Guid.NewGuid().ToString()));
				Assert.InRange(Databases.OpenConnections(), 0, open + 1);
			}
			finally
			{
				AppDomain.Unload(program);
			}
		}
	}
}

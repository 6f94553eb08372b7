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
			Man_SendPO.Correlation correlation = new Man_SendPO.Correlation();
			correlation.CreateCorrelationInfo("instance-1", "queue-7", order);
			Assert.Equal("queue-7", correlation.RetrieveCorrelationInfo(order));
			Assert.Equal("", correlation.RetrieveCorrelationInfo(Guid.NewGuid().ToString()));
		}

		/// <summary>The DSN settings come from this test assembly's App.config.</summary>
		[Fact]
		public void CommonLibCorrelationGivesBackTheQueueId()
		{
			string order = Guid.NewGuid().ToString();
			CommonLib.Database.Correlation correlation = new CommonLib.Database.Correlation();
			correlation.CreateCorrelationInfo("instance-2", "queue-9", order);
			Assert.Equal("queue-9", correlation.RetrieveCorrelationInfo(order));
			Assert.Equal("", correlation.RetrieveCorrelationInfo(null));
		}
	}
}

/*
 * Gives the SendPO class and its ISendPO interface fixed Guid values; SendPO is declared partial
 * and implements ISendPO's ProcessInventory.
 */
using System;
using System.Runtime.InteropServices;
using Man_SendPO.localhost;

namespace Man_SendPO
{
	/// <summary>
	/// Insert Inventory To System.
	/// </summary>
	[Guid("104B9773-1070-4cd9-9B41-5D26D941CDEA")]
	public partial class SendPO :ISendPO{
		public SendPO(){
		}
	}

	[Guid("BF399900-5A46-45c4-AB19-83A4B47C2260")]
	public interface ISendPO
	{
		void ProcessInventory(
			string strDocument, string instance, string queueid);
	}
}

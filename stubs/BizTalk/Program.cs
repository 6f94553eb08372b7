// Stand-in for the BizTalk orchestration's call into the manufacturer's COM component: reads a
// purchase-order document file and hands it to SendPO.ProcessInventory.
using System;
using System.IO;
using Man_SendPO;

namespace BizTalk
{
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 3)
			{
				Console.WriteLine("usage: BizTalk.exe purchase_order_file instance queueid");
				return 1;
			}
			new SendPO().ProcessInventory(File.ReadAllText(args[0]), args[1], args[2]);
			Console.WriteLine("Sent");
			return 0;
		}
	}
}

/*
 * Keeps an ordered list of LineItem objects and serves as its own enumerator, so every loop over
 * an instance shares one cursor, _Index.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;


namespace CommonLib.BusinessObjects
{
	[Serializable()]
	[XmlRootAttribute()]
	public class LineItems:IEnumerable, IEnumerator
	{

		private System.Collections.ArrayList _LineItemsList;
		private int _Index;

		public LineItems()
		{
			_LineItemsList = new ArrayList();
			_Index = 0;
			return;
		}

		public IEnumerator GetEnumerator()
		{
			// Moves the cursor to -1, so starting a new loop restarts any loop already running on
			// this instance.
			Reset();
			return this;
		}

		public int Count()
		{
			return (_LineItemsList.Count);

		}

		public void Add(LineItem lineItem)
		{
			// Points the item back at this collection before storing it.
			lineItem._LineItems = this;
			_LineItemsList.Add(lineItem);
			return;
		}

		public int IndexOf(LineItem lineItem)
		{
			return (_LineItemsList.IndexOf(lineItem));
		}

		public void Add(Object lineItem)
		{
			return;
		}


		public bool MoveNext()
		{
			// Advances first, then checks: with two items, successive calls return true (index 0),
			// true (index 1), then false (index 2).
			_Index++;
			if (_Index >= _LineItemsList.Count)
				return false;
			else
				return true;

		}

		public void Reset()
		{
			_Index = -1;
		}



		public LineItem Current
		{
			get
			{
				// Before the first MoveNext after Reset the index is -1, so this returns null
				// instead of reading the list.
				if (_Index >= 0)
					return (LineItem)(_LineItemsList[_Index]);
				else
					return null;
			}
		}


		object IEnumerator.Current
		{
			get
			{
				return _LineItemsList[_Index];
			}
		}
	}
}

/*
 * Typed list of DocElement over CollectionBase: Add stores an element and the indexer casts each
 * entry back.
 */
using System.Collections;

namespace DalviLin.Printing
{
	/// <summary>
	/// Summary description for DocElementCollection.
	/// </summary>
	public class DocElementCollection : CollectionBase
	{
		public DocElementCollection()
		{
		}

		public DocElement this [int index]
		{
			get
			{
				return (DocElement)this.List[index];
			}
		}

		public void Add(DocElement element)
		{
			this.List.Add(element);
		}
	}
}

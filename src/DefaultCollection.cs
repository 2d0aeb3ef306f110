/*
 * Typed list over CollectionBase that works on InnerList directly, so these methods skip
 * CollectionBase's validation hooks; Add is virtual and returns its argument for chaining.
 */
using System;
using System.Collections;

namespace Belveza.DMS.EloNativeClient
{
	public class DefaultCollection<objecttype> : CollectionBase 
	{
		public virtual objecttype Add(objecttype obj)
		{
			InnerList.Add(obj);
			return obj;
		}

		public bool Contains(objecttype obj)
		{
			return InnerList.Contains(obj);
		}

		public objecttype this[int index]
		{
			get { return (objecttype) InnerList[index]; }
			set { InnerList[index] = value; }
		}

		public void Remove(objecttype obj)
		{
			InnerList.Remove(obj);
		}
	}
}

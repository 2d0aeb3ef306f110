/*
 * Adds lookup by name; elements must implement INamedObject or the cast in GetIndex throws.
 */
using System;

namespace Belveza.DMS.EloNativeClient
{
	public class NamedCollection<objecttype> : DefaultCollection<objecttype>
	{
		/// <summary>
		/// Returns the first match's position or -1; each element's CaseIgnore decides whether both
		/// names are lowered before comparing.
		/// </summary>
		public int GetIndex(string name)
		{
			int ret = -1;

			for (int i=0; i < InnerList.Count; i++)
			{
				INamedObject no = (INamedObject) InnerList[i];
				string myname = (no.CaseIgnore) ? no.Name.ToLower() : no.Name;
				string cname = (no.CaseIgnore) ? name.ToLower() : name;

				if (myname == cname)				
				{	
					ret = i;
					break;
				}
			}
			return ret;
		}

		public objecttype this[string name]
		{
			get 	 
			{ 
				int idx = GetIndex(name);
				return (objecttype) ((idx == -1) ? null :InnerList[idx] );
			}
			// Replaces the first match or appends via InnerList, skipping any Add override.
			set	 
			{ 
				int idx = GetIndex(name);

				if (idx == -1)
					InnerList.Add(value);
				else
					InnerList[idx] = value;
			}
		}
	}
}

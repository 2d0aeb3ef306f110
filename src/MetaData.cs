/*
 * Case-insensitive named set of metadata keys for one owner; all Add overloads pass through the
 * override, which links each key back to this collection.
 */
using System;

namespace Belveza.DMS.EloNativeClient
{
	public class MetaData : NamedCollection<MetaDataKey>
	{
		private ArchiveObject m_parentobject = null;

		public MetaData(ArchiveObject sobject)
		{
			m_parentobject = sobject;
		}

		public override MetaDataKey Add(MetaDataKey obj)
		{
			obj.MetaData = this;
			return base.Add (obj);
		}

		public MetaDataKey Add(string name, string value)
		{
			MetaDataKey mdk = new MetaDataKey();
			mdk.Name = name;
			mdk.Value = value;
			return this.Add(mdk);
		}

		public MetaDataKey Add(int index, string value)
		{
			MetaDataKey mdk = new MetaDataKey();
			mdk.Index = index;
			mdk.Value = value;
			return this.Add(mdk);
		}

		public ArchiveObject ParentObject 
		{
			get { return m_parentobject; }
		}

		public void SetValue(string name, string value)
		{
			// Updates the first key matching the name ignoring case, else appends; after
			// Add("Title","a"), SetValue("TITLE","b") changes that key instead of adding one.
			MetaDataKey mdk = this[name];
			if (mdk != null)
				mdk.Value = value;
			else			
				Add(name, value);
		}
	}
}

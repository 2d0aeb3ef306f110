/*
 * Replicates archive content between archives by writing objects, masks and replication sets to
 * XML files and reading them back. The export side reads from the archive held in Archive and
 * writes one XML per object into ExportPath, optionally copying each version's file under its hex
 * document id. The import side reads those files from ImportPath and inserts or updates rows
 * matched by GUID, name or key rather than by local id, so imported objects get new local ids.
 * Archive must be set before any other call, and its setter also adds the timestamp columns that
 * BuildTimestampSQL reads. ExportBranch temporarily points ExportPath at a per-branch subfolder
 * that its nested calls also use.
 */
#region Using Directives

using System;
using System.Web;
using System.Xml;
using System.IO;
using System.Data;
using System.Security.Cryptography;
using System.Runtime.InteropServices;


using Belveza.DMS.ObjectLibrary;
using Belveza.DMS.ObjectLibrary.Imp.ELO;
using Belveza.DMS.EloNativeClient.ELO;

#endregion

namespace Belveza.DMS.EloNativeClient.ELO.Replication
{
	/// <summary>
	/// COM-visible with a fixed GUID and ProgId and no generated class interface, so COM clients
	/// reach it only through IEloReplEngine.
	/// </summary>
	[Guid("152962CF-38A3-4e31-A1D0-EEB6133EFF5B")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("Belveza.DMS.EloNativeClient.EloReplEngine")]
	[ComVisible(true)]
	public class EloReplEngine : IEloReplEngine
	{
		#region members

		/// <summary>
		/// Object types below this value are handled as structure items (folders) and values at or
		/// above it as documents with versions; export, import and SetReplInformation all branch on
		/// this comparison.
		/// </summary>
		private const int OtypeRegister = 254;
		/// <summary>
		/// Import returns 0 at once for any file whose type equals this value, without creating or
		/// changing anything.
		/// </summary>
		private const int OtypeReplicated = 9999;

		/// <summary>
		/// Every method dereferences this, so it must be assigned through Archive before use.
		/// </summary>
		private EloArchive m_eloarchive = null;
		/// <summary>
		/// Export target folder; while it is empty, Path.Combine leaves file names relative to the
		/// current directory.
		/// </summary>
		private string m_exportpath = "";
		/// <summary>
		/// Folder that ImportSingleObject reads object files and version files from; IsInsideFolder
		/// checks each object file name against it.
		/// </summary>
		private string m_importpath = "";

		#endregion

		#region ctor

		/// <summary>
		/// Parameterless so COM clients can create the engine; Archive must then be assigned before
		/// calling anything else.
		/// </summary>
		public EloReplEngine()
		{
		}

		/// <summary>
		/// Assigns through the property rather than the field so the timestamp columns are added
		/// here too.
		/// </summary>
		public EloReplEngine(EloArchive eloarchive)
		{
			this.Archive = eloarchive;
		}

		#endregion ctor

		#region properties

		public EloArchive Archive
		{
			get { return m_eloarchive; }
			// Each ALTER runs in its own try with an empty catch, so the setter completes whether
			// or not a column could be added. The objtstamp and notetstamp columns are read later
			// by BuildTimestampSQL and the note export.
			set { 
				m_eloarchive = value;
				try
				{
					//Create the Timestamp columns
					m_eloarchive.dbExecute("ALTER TABLE objekte ADD objtstamp varchar(20)");
				}
				catch {}
				try
				{
					// Wrapped separately so a failure on the first table does not stop this one
					// from being tried.
					m_eloarchive.dbExecute("ALTER TABLE haftnotiz ADD notetstamp varchar(20)");
				}
				catch {}

			}
		}

		public string ExportPath
		{
			get {return m_exportpath;}
			set {m_exportpath = value;}
		}

		public string ImportPath
		{
			get {return m_importpath;}
			set {m_importpath = value;}
		}
		#endregion
		
		#region methods

		/// <summary>
		/// Builds a sql statement to compose information about the latest
		/// change made to the object. 
		/// </summary>
		public string BuildTimestampSQL(int objectid)
		{
			// Each WriteLine ends a line, so the four SELECT parts join into one statement
			// separated by line breaks.
			StringWriter sb = new StringWriter ();

			//Select the latest changed document timestamp
			//Wrap substatements
			sb.WriteLine ("SELECT MAX(Timestamp) As Timestamp FROM (");
			//Now the object itself
			sb.WriteLine ("SELECT objtstamp As Timestamp FROM objekte WHERE objstatus = 0 and objid={0}", objectid);
			// UNION merges the three sources, which removes duplicate values before MAX picks the
			// largest. The columns are varchar, so MAX compares them as text.
			sb.WriteLine ("UNION");
			//The note
			sb.WriteLine ("SELECT notetstamp As Timestamp FROM haftnotiz WHERE parentid={0}", objectid);
			sb.WriteLine ("UNION");
			//All documents
			sb.WriteLine ("SELECT doctstamp As Timestamp FROM dochistory WHERE objectid={0}", objectid);
			// Derived tables need an alias in SQL, hence "subquery". For objectid 42, the
			// statement covers the object row with objid=42 (only if objstatus = 0), its notes
			// with parentid=42 and its history rows with objectid=42.
			sb.WriteLine (") subquery");

			return sb.ToString();
		}

		/// <summary>
		/// Returns the full filename for the given base name.
		/// </summary>
		public string CompleteFileName (string filename)
		{
			// Treats the argument as a directory plus a name prefix. For "imp\000000FF", this
			// searches "imp" for "000000FF*.*" and so finds the version file whatever extension
			// the export gave it.
			string dirname = Path.GetDirectoryName(filename);
			filename = Path.GetFileName (filename);
			// Directory.GetFiles throws if the directory does not exist.
			string[] files = Directory.GetFiles (dirname, filename + "*.*");
			// Returns the first match in whatever order GetFiles gives, or an empty string when
			// nothing matches; ImportSingleObject skips the version in that case.
			if (files.Length > 0)
				return files[0];
			return  "";
		}

		public void ExportMasks (string filename)
		{
			XmlDocument xml = new XmlDocument ();
			XmlNode root;

			root = xml.AppendChild (xml.CreateElement ("masks"));

			try 
			{

				string sql = "";

				// Masks are written in maskno order, one mask element each, with their lines
				// nested beneath; ImportMasks reads back the same attribute names.
				sql = string.Format("SELECT * FROM {0} ORDER BY maskno",m_eloarchive.GetTableName (Tables.DocMasks));
				DataTable table = m_eloarchive.dbGetDataTable (sql);
			
				for (int i=0;i<table.Rows.Count;i++)
				{
					DataRowEx r = (DataRowEx) table.Rows[i];
					XmlNode mask = root.AppendChild (xml.CreateElement ("mask"));
				
					mask.Attributes.SetNamedItem(xml.CreateAttribute ("name")).InnerText = Convert.ToString(r.GetValue("maskname"));
					mask.Attributes.SetNamedItem(xml.CreateAttribute ("number")).InnerText = Convert.ToString(r.GetValue("maskno"));
					mask.Attributes.SetNamedItem(xml.CreateAttribute ("index")).InnerText=Convert.ToString(r.GetValue("maskindex"));
					mask.Attributes.SetNamedItem(xml.CreateAttribute ("barcode")).InnerText=Convert.ToString(r.GetValue("maskbarcode"));
					mask.Attributes.SetNamedItem(xml.CreateAttribute ("key")).InnerText=Convert.ToString(r.GetValue("maskkey"));
					mask.Attributes.SetNamedItem(xml.CreateAttribute ("dkind")).InnerText=Convert.ToString(r.GetValue("maskdkind"));
					mask.Attributes.SetNamedItem(xml.CreateAttribute ("text")).InnerText=Convert.ToString(r.GetValue("masktext"));
					mask.Attributes.SetNamedItem(xml.CreateAttribute ("lifetime")).InnerText = Convert.ToString(r.GetValue("lifetime"));
					mask.Attributes.SetNamedItem(xml.CreateAttribute ("lock")).InnerText=Convert.ToString(r.GetValue("masklock"));
					mask.Attributes.SetNamedItem(xml.CreateAttribute ("flags")).InnerText=Convert.ToString(r.GetValue("maskflags"));

					// Loads the lines of the current mask by its number; each becomes a line
					// element under that mask's lines node.
					sql = string.Format("SELECT * FROM {0} WHERE maskno = {1}",m_eloarchive.GetTableName(Tables.MaskLines),r["maskno"]);
					DataTable dtlines = m_eloarchive.dbGetDataTable (sql);
					XmlNode lines = mask.AppendChild (xml.CreateElement ("lines"));
					for (int p=0;p<dtlines.Rows.Count;p++)
					{
						DataRowEx l = (DataRowEx)dtlines.Rows[p];
						
						XmlNode line = lines.AppendChild (xml.CreateElement("line"));
						line.Attributes.SetNamedItem(xml.CreateAttribute ("number")).InnerText = Convert.ToString(l.GetValue("mlineno"));
						line.Attributes.SetNamedItem(xml.CreateAttribute ("caption")).InnerText = Convert.ToString(l.GetValue("linebez"));
						line.Attributes.SetNamedItem(xml.CreateAttribute ("name")).InnerText =  Convert.ToString(l.GetValue("linekey"));
						line.Attributes.SetNamedItem(xml.CreateAttribute ("max")).InnerText = Convert.ToString(l.GetValue("linemax"));
						line.Attributes.SetNamedItem(xml.CreateAttribute ("min")).InnerText = Convert.ToString(l.GetValue("linemin"));
						line.Attributes.SetNamedItem(xml.CreateAttribute ("type")).InnerText = Convert.ToString(l.GetValue("linetype"));
						line.Attributes.SetNamedItem(xml.CreateAttribute ("flags")).InnerText = Convert.ToString(l.GetValue("lineflags"));

					}
				}
				 
			}
			catch (Exception)
			{
				throw;
			}

			OnXmlDocumentSave (xml,filename);

		}

		/// <summary>
		/// Writes every column of the replication-set table as an attribute named after the column,
		/// so column names must be valid XML names or CreateAttribute throws. ImportReplSet maps
		/// attributes back to columns by the same names.
		/// </summary>
		public void ExportReplSets (string filename)
		{
			XmlDocument xml = new XmlDocument ();
			XmlNode root;

			root = xml.AppendChild (xml.CreateElement ("replsets"));

			try 
			{

				string sql = "";

				sql = string.Format("SELECT * FROM {0}",m_eloarchive.GetTableName (Tables.ReplsetNames));
				DataTable table = m_eloarchive.dbGetDataTable (sql);

				for (int i=0;i<table.Rows.Count;i++)
				{
					DataRowEx r = (DataRowEx) table.Rows[i];
					XmlNode replset = root.AppendChild (xml.CreateElement ("replset"));

					foreach (DataColumn c in table.Columns)
						replset.Attributes.SetNamedItem(xml.CreateAttribute (c.ColumnName)).InnerText = Convert.ToString(r.GetValue(c.ColumnName));
				}
				 
			}
			catch (Exception)
			{
				throw;
			}

			OnXmlDocumentSave (xml,filename);

		}

		/// <summary>
		/// Exports a single object without its childs into the current exportpath.
		/// Returns the guid of the exported object.
		/// </summary>
		public Guid ExportSingleObject (int objectid, bool exportdocs)
		{
			// Copied byte counts go into this local and are dropped; use the four-argument
			// overload to get the size.
			long dummy = 0;
			return ExportSingleObject(objectid,exportdocs,false,ref dummy);
		}

		/// <summary>
		/// Exports a branch (all siblings) of a structure into the current exportpath. The real
		/// relation will be established in import, depending on the importpath-root.
		/// </summary>
		public void ExportBranch (int objectid, bool recursive)
		{
			ExportBranch(objectid,recursive,0);
		}

		/// <summary>
		/// Exports a branch (all siblings) of a structure into the current exportpath. The real
		/// relation will be established in import, depending on the importpath-root.
		/// </summary>
		public void ExportBranch (int objectid, bool recursive, int levelcount)
		{
			// This overload recurses with levelcount + 1. Only the top call (level 0) creates the
			// branch folder and exports the branch root itself.
			long dummy = 0;
			string curexportpath = m_exportpath;
			IDmsObject parent = this.m_eloarchive.ReadObject(objectid);
			// Only structure items can be branches; anything else throws at the end.
			if (parent.ObjectType < OtypeRegister)
			{
				DataTable dt;
			
				if (levelcount == 0)
				{
					// Redirects the shared export path into "Branch.<guid>" under the current one.
					// The deeper recursive calls keep writing there because the field stays
					// changed until the top call restores it.
					m_exportpath = Path.Combine  (m_exportpath, "Branch." + parent.GUID.ToString());
					// Deletes any previous export of the same branch first, so the folder holds
					// only this run's files.
					if (Directory.Exists (m_exportpath)) Directory.Delete (m_exportpath,true);
					if (!Directory.Exists (m_exportpath)) Directory.CreateDirectory (m_exportpath);
					// The root goes in without document files.
					this.ExportSingleObject (parent.ID,false,false,ref dummy);
				}
				dt = this.m_eloarchive.GetObjectTable (parent.ID);

				foreach (DataRow dr in dt.Rows)
				{
					int childid = Convert.ToInt32 (dr["ObjectID"]);
					int childtype = Convert.ToInt32 (dr["Type"]);
					
					// Documents are exported with their files. Structure children are exported
					// without files and, when recursive, descended into. For a folder holding one
					// document and one subfolder, the document gets XML plus files, and the
					// subfolder gets XML and then its own children.
					if (childtype >= OtypeRegister)
						this.ExportSingleObject (childid,true);
					else
					{
						this.ExportSingleObject (childid,false);
						if (recursive)
							this.ExportBranch (childid,true,levelcount + 1);
					}

				}
				// Only the top-level call restores the caller's export path.
				if (levelcount == 0)
					m_exportpath = curexportpath;
			}
			else
			{
				throw new Exception ("Object must be of type structure");
			}
			
		}

		/// <summary>
		/// Exports a single object without its childs.
		/// </summary>
		public Guid ExportSingleObject (int objectid, bool exportdocs, bool exportparent,ref long size)
		{

			// Stays Guid.Empty only if an exception escapes, since the normal path overwrites it
			// before returning.
			Guid result = Guid.Empty;

			XmlDocument xml = new XmlDocument ();

			try
			{

				IDmsObject idmsobj = m_eloarchive.ReadObject(objectid);
			
				//Create our basic xml structure
				XmlNode doc = xml.AppendChild (xml.CreateElement ("document"));
			
				doc.AppendChild (xml.CreateElement ("short")).InnerText = idmsobj.Short;
				doc.AppendChild (xml.CreateElement ("type")).InnerText = idmsobj.ObjectType.ToString();
				doc.AppendChild (xml.CreateElement ("memo")).InnerText = idmsobj.Memo;
				// Dates are written as yyyyMMdd, the eight-digit form that ParseDate on import
				// splits directly.
				doc.AppendChild (xml.CreateElement ("idate")).InnerText = idmsobj.InsertDate.ToString("yyyyMMdd");
				doc.AppendChild (xml.CreateElement ("xdate")).InnerText = idmsobj.ExternalDate.ToString("yyyyMMdd");
				doc.AppendChild (xml.CreateElement ("guid")).InnerText = m_eloarchive.escapeGuid(idmsobj.GUID);
				doc.AppendChild (xml.CreateElement ("docid")).InnerText = idmsobj.DocumentID.ToString();
				doc.AppendChild (xml.CreateElement ("flags")).InnerText = idmsobj.Flags.ToString();
				// The mask is stored by the value LookupMaskNumber returns, and import turns it
				// back with LookupMaskName, so masks line up between archives by that lookup
				// rather than by local number.
				doc.AppendChild (xml.CreateElement ("mask")).InnerText = this.m_eloarchive.LookupMaskNumber (idmsobj.DocType);
				doc.AppendChild (xml.CreateElement ("timestamp")).InnerText = idmsobj.Timestamp.ToString();
				doc.AppendChild (xml.CreateElement ("replset")).InnerText = idmsobj.Replset;
				doc.AppendChild (xml.CreateElement ("status")).InnerText = idmsobj.Status.ToString();

				//keys
				XmlNode keysroot = doc.AppendChild (xml.CreateElement ("keys"));
				foreach (DmsMetaKey mk in idmsobj.MetaInformation)
				{
					XmlNode key =keysroot.AppendChild (xml.CreateElement ("key"));
					key.Attributes.SetNamedItem(xml.CreateAttribute ("number")).InnerText=mk.Index.ToString();
					key.Attributes.SetNamedItem(xml.CreateAttribute ("name")).InnerText=mk.Name;
					key.Attributes.SetNamedItem(xml.CreateAttribute ("value")).InnerText=mk.Value;

				}

				// Root-level objects (ParentID 0) get no arcpath or parentguids. Import then keeps
				// the parentid passed to it even when importparent is set.
				if (idmsobj.ParentID != 0)
				{
					EloPathInformation epi = this.m_eloarchive.GetArcPath (objectid,false);
				
					doc.AppendChild (xml.CreateElement ("arcpath")).InnerText = epi.ArcPath;
					// The ancestor GUIDs are escaped and joined with EloGlobal.Delimiter, and
					// ImportSingleObject splits them on the same delimiter's characters.
					doc.AppendChild (xml.CreateElement ("parentguids")).InnerText = string.Join (EloGlobal.Delimiter,Array.ConvertAll ((Guid[])epi.GUIDList.ToArray (typeof(Guid)),m_eloarchive.escapeGuid));
				}

				//Version information
				if (!(idmsobj.ObjectType < OtypeRegister))
				{
					DmsDocument oDmsDoc = (DmsDocument)idmsobj;
					XmlNode versions = doc.AppendChild (xml.CreateElement ("versions"));

					foreach (DmsDocVersion version in oDmsDoc.Versions)
					{
						
						XmlNode v  = versions.AppendChild (xml.CreateElement ("version"));

						v.Attributes.SetNamedItem(xml.CreateAttribute ("guid")).InnerText = m_eloarchive.escapeGuid(version.DocumentGuid);
						v.Attributes.SetNamedItem(xml.CreateAttribute ("docid")).InnerText=version.DocumentID.ToString ();
						v.Attributes.SetNamedItem(xml.CreateAttribute ("createdate")).InnerText=version.DateCreated.ToString("yyyyMMdd");
						v.Attributes.SetNamedItem(xml.CreateAttribute ("version")).InnerText=version.Version;
						v.Attributes.SetNamedItem(xml.CreateAttribute ("comment")).InnerText=version.Comment;
						v.Attributes.SetNamedItem(xml.CreateAttribute ("md5")).InnerText=version.DocumentMD5;
						v.Attributes.SetNamedItem(xml.CreateAttribute ("timestamp")).InnerText=version.TimeStamp.ToString ();

						if (exportdocs)
						{
							int documentid = version.DocumentID;
							string path = this.m_eloarchive.ELOHelper.GetDocumentPath (documentid);
							// The copy is named by the document id as eight uppercase hex digits
							// plus the source extension, so id 255 becomes "000000FF" plus that
							// extension. Import finds it again through CompleteFileName.
							string newpath = Path.Combine (m_exportpath,documentid.ToString("X8") + Path.GetExtension (path));

							if (File.Exists (path))
							{
								// Clears attributes such as read-only before deleting, so a
								// leftover copy from an earlier export does not stop the
								// overwrite.
								if (File.Exists (newpath))
								{
									File.SetAttributes(newpath, FileAttributes.Normal);
									File.Delete (newpath);
								}
								File.Copy (path,newpath,true);
								// Adds the size of each copied file to the caller's running total;
								// versions whose source file is missing add nothing.
								size += new FileInfo (newpath).Length;
							}
						}
					}
				}

				string sql = string.Format("SELECT * FROM {0} WHERE parentid = {1}",m_eloarchive.GetTableName (Tables.Notes),objectid);
				DataTable notetable = m_eloarchive.dbGetDataTable (sql);
				XmlNode notes = doc.AppendChild (xml.CreateElement ("notes"));
				for (int i=0;i<notetable.Rows.Count;i++)
				{
					DataRowEx n = (DataRowEx) notetable.Rows[i];
					XmlNode note = notes.AppendChild (xml.CreateElement ("note"));
					
					note.Attributes.SetNamedItem(xml.CreateAttribute ("guid")).InnerText = Convert.ToString(n.GetValue("noteguid"));
					note.Attributes.SetNamedItem(xml.CreateAttribute ("userid")).InnerText = Convert.ToString(n.GetValue("userid"));
					note.Attributes.SetNamedItem(xml.CreateAttribute ("xpos")).InnerText = Convert.ToString(n.GetValue("xpos"));
					note.Attributes.SetNamedItem(xml.CreateAttribute ("ypos")).InnerText = Convert.ToString(n.GetValue("ypos"));
					note.Attributes.SetNamedItem(xml.CreateAttribute ("notetype")).InnerText = Convert.ToString(n.GetValue("notetype"));
					note.Attributes.SetNamedItem(xml.CreateAttribute ("desc")).InnerText = Convert.ToString(n.GetValue("pidesc"));
					note.Attributes.SetNamedItem(xml.CreateAttribute ("pageno")).InnerText = Convert.ToString(n.GetValue("pageno"));
					note.Attributes.SetNamedItem(xml.CreateAttribute ("createdate")).InnerText = Convert.ToString(n.GetValue("createdate"));
					note.Attributes.SetNamedItem(xml.CreateAttribute ("timestamp")).InnerText = Convert.ToString(n.GetValue("notetstamp"));
					note.Attributes.SetNamedItem(xml.CreateAttribute ("lock")).InnerText=Convert.ToString(n.GetValue("hlock"));
				}
			
				// The object's XML is named by its escaped GUID and goes through OnXmlDocumentSave
				// like every other export.
				OnXmlDocumentSave (xml,Path.Combine (m_exportpath, m_eloarchive.escapeGuid(idmsobj.GUID) + ".xml"));

				//Make sure we can structurally refill the structure in case of non tree conform
				//selective replication
				if (idmsobj.ParentID != 0 & exportparent)
				{
					EloPathInformation epi = this.m_eloarchive.GetArcPath (objectid,false);
					for (int i=0; i < epi.IDList.Count;i++)
						ExportSingleObject(Convert.ToInt32 (epi.IDList[i]),exportdocs);
				}
				result = idmsobj.GUID;
			}
			catch (Exception)
			{
				throw;
			}

			return result;
		}

		/// <summary>
		/// Returns the latest change timestamp for the object.
		/// </summary>
		public string GetLatestTimestamp (int objectid)
		{
			string sql = "";
			string Result = "";

			sql = this.BuildTimestampSQL (objectid);

			DataTable t = m_eloarchive.dbGetDataTable (sql);
			if (t.Rows.Count > 0)
			{
				DataRowEx r = (DataRowEx) t.Rows[0];
				// Returns an empty string when the query yields no row; GetValue is given an
				// empty-string default for the column.
				Result = (string) r.GetValue ("Timestamp","");
			}
			return Result;
		}

		/// <summary>
		/// Returns the latest change timestamp for an object.
		/// </summary>
		public string GetLatestTimestamp (Guid objectguid)
		{
			// Resolves the GUID to a local objid and reuses the id overload; an unknown GUID gives
			// an empty string.
			string sql = string.Format ("SELECT objid FROM {0} WHERE objguid = '{1}'",
				m_eloarchive.GetTableName (Tables.Objects),
				this.m_eloarchive.escapeGuid (objectguid));

			string Result = "";

			DataTable t = m_eloarchive.dbGetDataTable (sql);
			if (t.Rows.Count > 0)
			{
				DataRowEx r = (DataRowEx) t.Rows[0];
				Result = GetLatestTimestamp((int)r.GetValue ("objid"));
			}
			return Result;
		}

		public void ImportBranch (int parentid, string sguid)
		{
			ImportBranch (parentid,sguid,0);
		}

		public void ImportBranch (int parentid, string sguid, int levelcount)
		{
		}

		public void ImportMasks (string filename)
		{
			XmlDocument xml = new XmlDocument ();
			// Clearing the resolver stops the loader from fetching external DTDs or entities
			// referenced by the file; the same is done in every import method here.
			xml.XmlResolver = null;

			try 
			{
				xml.Load (filename);

				XmlNode masks = xml.SelectSingleNode ("masks");

				foreach (XmlNode mask in masks.ChildNodes)
				{
					//Check for the existence of the mask with this name
					//we do not check with masknumber because maybe somebody
					//else registered another mask with the same mask number?

					string sql = string.Format ("SELECT * FROM {0} WHERE maskname='{1}'",m_eloarchive.GetTableName (Tables.DocMasks),mask.Attributes["name"].InnerText.Replace ("'","''"));
					DataTable dtmask = m_eloarchive.dbGetDataTable (sql);
					DataRowEx dtm = null;

					// Masks are matched by name, so a mask new to this archive gets the next local
					// maskno. Its lines are then keyed by that new number, not by the exported
					// one.
					if (dtmask.Rows.Count == 0)
					{
						dtm = (DataRowEx) dtmask.NewRow();
						dtmask.Rows.Add (dtm);
						dtm["maskno"] = m_eloarchive.dbGetNextID (Tables.DocMasks);
					}
					else
						dtm = (DataRowEx) dtmask.Rows[0];
					
					dtm["maskname"] = mask.Attributes["name"].InnerText;
					dtm["maskbarcode"] = mask.Attributes["barcode"].InnerText;
					dtm["maskkey"]=mask.Attributes["key"].InnerText;
					dtm["lifetime"] = mask.Attributes["lifetime"].InnerText;
					// ParseInt turns blank attributes into 0 for these numeric columns.
					dtm["maskindex"] = ParseInt (mask.Attributes["index"].InnerText);
					dtm["masktext"] = mask.Attributes["text"].InnerText;
					dtm["maskdkind"] = ParseInt (mask.Attributes["dkind"].InnerText);
					dtm["masklock"] = ParseInt (mask.Attributes["lock"].InnerText);
					dtm["maskflags"] = ParseInt (mask.Attributes["flags"].InnerText);

					XmlNode lines = mask.SelectSingleNode ("lines");

					foreach (XmlNode line in lines)
					{
						// Lines are matched by mask number and line number, so re-importing
						// updates the existing lines instead of adding duplicates.
						sql = string.Format ("SELECT * FROM {0} WHERE maskno = {1} AND mlineno = {2}",
							m_eloarchive.GetTableName (Tables.MaskLines),
							dtm["maskno"],
							Convert.ToInt32 (line.Attributes["number"].InnerText));

						DataTable dtline = m_eloarchive.dbGetDataTable (sql);
						DataRowEx ln = null;

						if (dtline.Rows.Count == 0)
						{
							ln = (DataRowEx)dtline.NewRow();
							dtline.Rows.Add (ln);
							ln["mlineno"] = Convert.ToInt32 (line.Attributes["number"].InnerText);
							ln["maskno"] = dtm["maskno"];
						}
						else
							ln = (DataRowEx)dtline.Rows[0];
					
						ln["linebez"] = line.Attributes["caption"].InnerText;
						ln["linetype"] = line.Attributes["type"].InnerText;
						ln["linekey"] = line.Attributes["name"].InnerText;
						ln["linemax"] = line.Attributes["max"].InnerText;
						ln["linemin"] = line.Attributes["min"].InnerText;
						ln["lineflags"] = line.Attributes["flags"].InnerText;
						// Each line's table is saved as soon as it is filled; the mask table is
						// saved only after all its lines.
						m_eloarchive.dbUpdate (dtline);
					}
					m_eloarchive.dbUpdate (dtmask);
				}
			}
			catch (Exception)
			{
				throw;
			}

		}

		public void ImportReplSet (string filename)
		{
			XmlDocument xml = new XmlDocument ();
			xml.XmlResolver = null;

			try 
			{
				xml.Load (filename);

				XmlNode replsets = xml.SelectSingleNode ("replsets");

				foreach (XmlNode replset in replsets.ChildNodes)
				{
					// Replication sets are keyed by rsid, so every exported replset element must
					// carry an rsid attribute or the read throws.
					string sql = string.Format ("SELECT * FROM {0} WHERE rsid = {1}",m_eloarchive.GetTableName (Tables.ReplsetNames),Convert.ToInt32 (replset.Attributes["rsid"].InnerText));
					DataTable dtreplset = m_eloarchive.dbGetDataTable (sql);
					DataRowEx dtr = null;

					if (dtreplset.Rows.Count == 0)
					{
						dtr = (DataRowEx) dtreplset.NewRow();
						dtreplset.Rows.Add (dtr);
					}
					else
						dtr = (DataRowEx) dtreplset.Rows[0];
					
					// Only attributes matching a column are written, each converted to that
					// column's type. For a new row this also sets rsid, because rsid comes in as
					// an attribute. A value that cannot be converted, such as an empty string for
					// a numeric column, throws.
					foreach (XmlAttribute att in replset.Attributes)
					{
						DataColumn c = dtreplset.Columns[att.Name];
						if (c != null)
							dtr[c.ColumnName] = Convert.ChangeType(att.InnerText,c.DataType);
					}

					m_eloarchive.dbUpdate (dtreplset);
				}
			}
			catch (Exception)
			{
				throw;
			}

		}

		public int ImportSingleObject (int parentid, string sguid,bool importparent)
		{
			return ImportSingleObject (parentid, sguid,importparent,0);
		}

		/// <summary>
		/// Imports one object file under parentid and returns the object's local id, or 0 for the
		/// replicated type. levelcount sets the stored type of imported structure items.
		/// </summary>
		public int ImportSingleObject (int parentid, string sguid,bool importparent, int levelcount)
		{
			int result = 0;
			XmlDocument xml = new XmlDocument ();
			xml.XmlResolver = null;

			try 
			{
				// A bare GUID string is wrapped and uppercased, so "abc" becomes "(ABC)". The file
				// name and the archive lookup below both use this form, so it must match the
				// escaped GUID the export used to name the file.
				if (!sguid.Contains ("("))
					sguid = "(" +  sguid.ToUpper() + ")";

				string filename = Path.Combine (m_importpath,sguid + ".xml");
				// Rejects GUID strings whose combined path resolves outside the import folder.
				if (!IsInsideFolder (m_importpath, filename))
					throw new Exception ("Object file must be located inside the import path");
				
				xml.Load (filename);

				XmlNode root = xml.SelectSingleNode ("document");
				XmlNode notes = root.SelectSingleNode ("notes");

				IDmsObject dmsobj = null;
				int otype = Convert.ToInt32 (root.SelectSingleNode ("type").InnerText);
				int masknumber = this.m_eloarchive.LookupMaskName (root.SelectSingleNode ("mask").InnerText);
				string sql = "";

				if (otype == OtypeReplicated)
					return 0;

				// A mask name that LookupMaskName cannot resolve gives a negative number, which is
				// stored as 0.
				if (masknumber < 0) 
					masknumber = 0;

				//Check for existing relation
				dmsobj = m_eloarchive.ReadObject(sguid);

				if (dmsobj == null)
				{
					if (!(otype < OtypeRegister))
						dmsobj = m_eloarchive.CreateDocument ();
					else
						dmsobj = m_eloarchive.CreateFolder ();
				}

				//Make sure we can structurally refill the structure in case of non tree conform
				//selective replication
				if(importparent)
				{
					if (root.SelectSingleNode ("parentguids") != null)
					{
						string[] parentguids = root.SelectSingleNode ("parentguids").InnerText.Split(EloGlobal.Delimiter.ToCharArray());
						// Rebuilds the ancestor chain from the top: parentid starts at 1, and each
						// ancestor is imported under the one before it, with its own level. For
						// parentguids A, B, C where C is this object, A goes under 1 at level 0, B
						// under A's id at level 1, and the loop stops at C.
						parentid = 1;
						levelcount = 0;
						for (int i = 0;i <= parentguids.GetUpperBound(0) ;i++)
						{
		
							if (parentguids[i] == sguid)
							{
								break;
							}
							parentid = ImportSingleObject (parentid,parentguids[i],false, levelcount++);
						}
					}
				}

				if (parentid == 413)
				{
					System.Diagnostics.Trace.Write (parentid);
				}
				// These fields overwrite whatever an existing object held, so the import file wins
				// for all of them.
				dmsobj.ChildCount = 1;
				dmsobj.ObjectType = Convert.ToInt32 (root.SelectSingleNode ("type").InnerText);
				dmsobj.Short = root.SelectSingleNode ("short").InnerText;
				dmsobj.DocType = Convert.ToString (masknumber);
				dmsobj.Memo = root.SelectSingleNode ("memo").InnerText;
				dmsobj.InsertDate = ParseDate(root.SelectSingleNode ("idate").InnerText);
				dmsobj.ExternalDate = ParseDate (root.SelectSingleNode ("xdate").InnerText);
				dmsobj.GUID = m_eloarchive.parseGuid (root.SelectSingleNode ("guid").InnerText);
				dmsobj.Replset = root.SelectSingleNode ("replset").InnerText;
				dmsobj.Timestamp = new EloTimeStamp (root.SelectSingleNode ("timestamp").InnerText);
				dmsobj.ParentID = parentid;
				dmsobj.Status = Convert.ToInt32(root.SelectSingleNode ("status").InnerText);
				// Ownership is set to the importing user rather than to any user from the export.
				dmsobj.UserID = m_eloarchive.UserID;
				//Fix record status!
				if (dmsobj.Status == 0 && dmsobj.ID > 0)
				{
					sql = string.Format ("UPDATE {0} SET relstatus = {1} WHERE objectid = {2}",
						this.m_eloarchive.GetTableName (Tables.Relation),
						dmsobj.Status == 0 ? 0 : 1,dmsobj.ID);
					m_eloarchive.dbExecute (sql);
				}
				
				//keys
				if (root.SelectSingleNode ("keys") != null)
				{
					XmlNode keysroot = root.SelectSingleNode ("keys");
				
					foreach (XmlNode key in keysroot.ChildNodes)
					{
						string keyname  = key.Attributes["name"].InnerText;
						string keyvalue  = key.Attributes["value"].InnerText;
						dmsobj.MetaInformation.Add (keyname,keyvalue);
					}
				}

				if (!(dmsobj.ObjectType < OtypeRegister))
				{
					DmsDocument oDmsDoc = (DmsDocument)dmsobj;
					XmlNode versions = root.SelectSingleNode ("versions");
					int realhiscount = 0;

					// Saves the document first so it has a local ID before history rows and
					// objhistcount refer to dmsobj.ID.
					oDmsDoc.Update();

					foreach (XmlNode version in versions.ChildNodes)
					{
						int historydocid =  Convert.ToInt32 (version.Attributes["docid"].InnerText);
						// Looks for the exported file by the source document id in eight-digit hex
						// with any extension. Versions without a file are skipped and do not reach
						// the objhistcount update.
						string srcfilename = Path.Combine (m_importpath,historydocid.ToString("X8"));
						srcfilename = this. CompleteFileName(srcfilename);
						if (srcfilename == "")
							continue;

						FileInfo fi = new FileInfo (srcfilename);

						// Files of 15*1024*1000 = 15,360,000 bytes or more are not imported. Such
						// a version is left out of realhiscount, but the count update below still
						// runs for it.
						if (fi.Length < 15*1024*1000)
						{
							//Search for an installed history guid first
							sql = string.Format ("SELECT * FROM {0} WHERE docguid = '{1}'",
								m_eloarchive.GetTableName (Tables.DocHistory),
								version.Attributes["guid"].InnerText.Replace ("'","''"));
							DataTable dthistory = m_eloarchive.dbGetDataTable (sql);
							DataRowEx dthis = null;
							// History rows are matched by version GUID. Only a new row gets its
							// file moved into the archive through MoveFile, which also supplies
							// the new local document id.
							if (dthistory.Rows.Count == 0)
							{
								dthis = (DataRowEx) dthistory.NewRow();
								dthistory.Rows.Add (dthis);
								historydocid = m_eloarchive.ELOHelper.MoveFile (srcfilename);
								dthis["documentid"] = historydocid;
								dthis["objectid"] = dmsobj.ID;
							}
							else
								dthis = (DataRowEx) dthistory.Rows[0];
						
							dthis.SetValue ("histversion",version.Attributes["version"].InnerText);
							dthis.SetValue("histcomment",version.Attributes["comment"].InnerText);
							dthis.SetValue("createdate",m_eloarchive.getELODate (ParseDate (version.Attributes["createdate"].InnerText)));
							dthis.SetValue("userid",m_eloarchive.UserID);
							dthis.SetValue("doctstamp",version.Attributes["timestamp"].InnerText);
							dthis.SetValue("docguid",version.Attributes["guid"].InnerText);
							

							//This will increase the revision count
							m_eloarchive.dbUpdate (dthistory);

							//Change the document itself
							if (version.Attributes["docid"].InnerText == root.SelectSingleNode ("docid").InnerText)
							{
								oDmsDoc.DocumentID = (int)dthis["documentid"];
								oDmsDoc.Update ();
							}
							realhiscount++;
						}
							//We update always ... the object may not have been complete before!
						sql = string.Format ("UPDATE {0} SET objhistcount = {1} WHERE objid = {2}",
							m_eloarchive.GetTableName (Tables.Objects),realhiscount, dmsobj.ID);
						m_eloarchive.dbExecute (sql);
					}
				}
				else
				{
					//The real place of this object
					dmsobj.ObjectType = levelcount + 1;
					dmsobj.Update ();
				}
				
				foreach (XmlNode note in notes.ChildNodes)
				{
					//Search for an installed note guid first
					sql = string.Format ("SELECT * FROM {0} WHERE noteguid = '{1}'",
						m_eloarchive.GetTableName (Tables.Notes),
						note.Attributes["guid"].InnerText.Replace ("'","''"));
					DataTable dtnote = m_eloarchive.dbGetDataTable (sql);
					DataRowEx dt = null;
					// Notes are matched by note GUID; new ones get the next local note id. Either
					// way parentid points at the local object id.
					if (dtnote.Rows.Count == 0)
					{
						dt = (DataRowEx) dtnote.NewRow();
						dtnote.Rows.Add (dt);
						dt["noteid"] = m_eloarchive.dbGetNextID(Tables.Notes);
					}
					else
						dt = (DataRowEx) dtnote.Rows[0];
					
					dt.SetValue ("noteguid",note.Attributes["guid"].InnerText);
					dt.SetValue("xpos",note.Attributes["xpos"].InnerText);
					dt.SetValue("ypos",note.Attributes["ypos"].InnerText);
					dt.SetValue("pidesc",note.Attributes["desc"].InnerText);
					dt.SetValue("createdate",note.Attributes["createdate"].InnerText);
					dt.SetValue("userid",note.Attributes["userid"].InnerText);
					dt.SetValue("pageno",note.Attributes["pageno"].InnerText);
					dt.SetValue("notetype",note.Attributes["notetype"].InnerText);
					dt.SetValue("parentid",dmsobj.ID);
					dt.SetValue ("notetstamp",note.Attributes["timestamp"].InnerText);
					dt.SetValue("hlock",note.Attributes["lock"].InnerText);
					m_eloarchive.dbUpdate (dtnote);
							
				}
				result = dmsobj.ID;
			}
			catch (Exception x)
			{
				throw x;
			}
			return result;
		}
			
		/// <summary>
		/// Sets replication information. Returns the number of objects touched.
		/// </summary>
		public int SetReplInformation (int objectid, EloReplInformation info,bool recursive)
		{
			// Returns 0 for an unknown id, and also for an object with no children. The start
			// object is not counted, only descendants. For a folder with two documents the result
			// is 2, and if one child is a folder holding three items the result is 2 + 3 = 5.
			IDmsObject parent = this.m_eloarchive.ReadObject(objectid);
			int updatecount = 0;
			if (parent != null)
			{
				parent.Replset = info.ToString();
				parent.Update();
				// Documents are updated but never descended into, even when recursive is set.
				if (recursive && parent.ObjectType < OtypeRegister)
				{
					DataTable dt = this.m_eloarchive.GetObjectTable (objectid);

					foreach (DataRow dr in dt.Rows)
					{
						int childid = (int) dr["ObjectID"];
					
						updatecount += this.SetReplInformation (childid,info,recursive);
						updatecount++;
					}
				}
			} 
			return updatecount;
		}

		/// <summary>
		/// Can be overridden in subclasses to save the xml elsewhere!
		/// </summary>
		protected virtual void OnXmlDocumentSave (XmlDocument xml, string filename)
		{
			// Receives every export: mask, replication-set and object XML alike.
			xml.Save (filename);
		}

		public int SetReplInformation (int objectid, string replinfo,bool recursive)
		{
			// Parses the text form with EloReplInformation.FromString and then applies it exactly
			// like the typed overload.
			EloReplInformation info = EloReplInformation.FromString (replinfo);
			return this.SetReplInformation(objectid,info,recursive);
		}

		private bool IsNumeric (string strin)
		{
			bool result = true;
			strin = strin.Trim ();

			// Accepts only the ASCII digits 0 to 9; an empty or all-blank string returns true
			// because the loop never runs.
			for (int i = 0; i < strin.Length;i++)
			{
				if (strin[i] < '0' || strin[i] > '9')
				{
					result = false;
					break;
				}
			}
			return result;
		}

		private DateTime ParseDate (string strin)
		{
			DateTime result = DateTime.MinValue;
			strin = strin.Trim();

			// Eight digits are read as yyyyMMdd, the form the export writes. Other text goes to
			// Convert.ToDateTime with current-culture rules. An empty string throws there, and an
			// impossible month or day throws in the DateTime constructor.
			if (strin.Length == 8 && this.IsNumeric(strin))
			{
				int year = Convert.ToInt32(strin.Substring (0,4));
				int month = Convert.ToInt32(strin.Substring(4,2));
				int day = Convert.ToInt32(strin.Substring(6,2));
				result = new DateTime (year,month,day);
			}
			else
				result = Convert.ToDateTime (strin);

			return result;
		}

		private static bool IsInsideFolder (string basepath, string path)
		{
			string root = Path.GetFullPath (string.IsNullOrEmpty (basepath) ? "." : basepath);
			// Appending the separator makes the prefix test match whole folder names, so with root
			// "C:\imp" a path under "C:\import" is not counted as inside. The test ignores case,
			// and an empty base means the current directory.
			if (!root.EndsWith (Path.DirectorySeparatorChar.ToString ()))
				root += Path.DirectorySeparatorChar;
			return Path.GetFullPath (path).StartsWith (root, StringComparison.OrdinalIgnoreCase);
		}

		private int ParseInt (string strin)
		{
			strin = strin.Trim ();
			// Blank or whitespace input gives 0; other non-numeric text makes Convert.ToInt32
			// throw.
			if (strin == "")
				return 0;
			return Convert.ToInt32 (strin);
		}
		#endregion

	}
}

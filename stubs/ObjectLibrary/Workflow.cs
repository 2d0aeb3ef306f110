// Stand-in for the Belveza DMS object library (Belveza.DMS.ObjectLibrary.Workflow): workflow nodes and
// diagrams, the table of overdue workflows and the manager that a repository implements.
using System;
using System.Collections.Generic;

namespace Belveza.DMS.ObjectLibrary.Workflow
{
	public abstract class DmsWorkflowManager
	{
		public DmsWorkflowManager()
		{
		}

		public abstract DmsWorkflowNode[] GetActiveNodes();
		public abstract DmsWorkflowTable GetOverdueDiagrams(int reminderTime);
		public abstract DmsWorkflowTable GetOverdueNodes(int reminderTime);
		public abstract DmsWorkflowDiagram GetTemplateDiagram(int templateID);
		public abstract DmsWorkflowDiagram ReadWorkflow(int workflowID);
		public abstract DmsWorkflowDiagram SaveWorkflow(DmsWorkflowDiagram workflowDiagram);
		public abstract DmsWorkflowNode SaveWorkflowNode(DmsWorkflowNode workflowNode);
	}

	public enum DmsWorkflowRowFlags
	{
		Normal,
		Overdue
	}

	public class DmsWorkflowNode
	{
		private int m_workflowid = 0;
		private int m_nodeid = 0;
		private int m_nodetype = 0;
		private string m_name = "";
		private int m_flags = 0;
		private string m_comment = "";
		private int m_alertwait = -1;
		private int m_posx = 0;
		private int m_posy = 0;
		private int m_priority = 0;
		private string m_userterminate = "";
		private int m_objectid = 0;
		private bool m_isnext = false;
		private DateTime m_enterdate = DateTime.MinValue;
		private DateTime m_finishdate = DateTime.MinValue;

		public int WorkflowID
		{
			get { return m_workflowid; }
			set { m_workflowid = value; }
		}

		public int NodeID
		{
			get { return m_nodeid; }
			set { m_nodeid = value; }
		}

		public int NodeType
		{
			get { return m_nodetype; }
			set { m_nodetype = value; }
		}

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public int Flags
		{
			get { return m_flags; }
			set { m_flags = value; }
		}

		public string Comment
		{
			get { return m_comment; }
			set { m_comment = value; }
		}

		public int AlertWait
		{
			get { return m_alertwait; }
			set { m_alertwait = value; }
		}

		public int PosX
		{
			get { return m_posx; }
			set { m_posx = value; }
		}

		public int PosY
		{
			get { return m_posy; }
			set { m_posy = value; }
		}

		public int Priority
		{
			get { return m_priority; }
			set { m_priority = value; }
		}

		public string UserTerminate
		{
			get { return m_userterminate; }
			set { m_userterminate = value; }
		}

		public int ObjectID
		{
			get { return m_objectid; }
			set { m_objectid = value; }
		}

		public bool IsNext
		{
			get { return m_isnext; }
			set { m_isnext = value; }
		}

		public DateTime EnterDate
		{
			get { return m_enterdate; }
			set { m_enterdate = value; }
		}

		public DateTime FinishDate
		{
			get { return m_finishdate; }
			set { m_finishdate = value; }
		}
	}

	public class DmsWorkflowDiagram : DmsWorkflowNode
	{
		private int m_timelimit = -1;
		private int m_timelimituserid = -1;

		public int TimeLimit
		{
			get { return m_timelimit; }
			set { m_timelimit = value; }
		}

		public int TimeLimitUserID
		{
			get { return m_timelimituserid; }
			set { m_timelimituserid = value; }
		}
	}

	public class DmsWorkflowTable
	{
		private List<DmsWorkflowTableRow> m_rows = new List<DmsWorkflowTableRow>();

		public void AddRow(DmsWorkflowTableRow row)
		{
			m_rows.Add(row);
		}

		public List<DmsWorkflowTableRow> Rows
		{
			get { return m_rows; }
		}
	}

	public class DmsWorkflowTableRow
	{
		private DmsWorkflowNode m_node = null;
		private DmsWorkflowRowFlags m_flags = DmsWorkflowRowFlags.Normal;
		private DmsWorkflowTable m_table = null;

		public DmsWorkflowTableRow(DmsWorkflowNode node, DmsWorkflowRowFlags flags, DmsWorkflowTable table)
		{
			m_node = node;
			m_flags = flags;
			m_table = table;
		}

		public DmsWorkflowNode Node
		{
			get { return m_node; }
		}

		public DmsWorkflowRowFlags Flags
		{
			get { return m_flags; }
		}
	}
}

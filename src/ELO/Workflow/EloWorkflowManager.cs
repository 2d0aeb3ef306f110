/*
 * Reads workflow state for an ELO archive from its workflow documents table and maps each row to a
 * DmsWorkflowNode or a DmsWorkflowDiagram. readNodeInternal is the row mapper for both the
 * active-node list and the two overdue queries, which share getWorkflowTable. That method lets SQL
 * select rows inside the reminder window and then sets the overdue status in code, optionally
 * leaving out weekend days. Table names, data access and date conversion all come from the owning
 * EloArchive.
 */
using System;
using System.Data;
using System.Collections.Generic;

using Belveza.DMS.ObjectLibrary;
using Belveza.DMS.ObjectLibrary.Workflow;
using Belveza.DMS.Kernel.EloNative.EloServer;

namespace Belveza.DMS.EloNativeClient.ELO.Workflow
{
    public class EloWorkflowManager : DmsWorkflowManager
    {
        private EloArchive m_archive = null;

        internal EloWorkflowManager(EloArchive archive) : base()
        {
            m_archive = archive;
        }

        /// <summary>
        /// Steps one whole day at a time from dat1 while it is still before dat2. Saturdays and
        /// Sundays are added to weekEndDays, which is never reset, and other days are returned.
        /// Example: Friday 10:00 to Monday 09:00 visits Fri, Sat and Sun, returns 1 and adds 2.
        /// When dat1 is not before dat2, nothing is counted.
        /// </summary>
        private int countWeekDays(DateTime dat1,DateTime dat2,ref int weekEndDays)
        {
            int retVal = 0;
            DateTime dat = dat1;
            while (dat < dat2)
            {
                if (dat.DayOfWeek == DayOfWeek.Saturday || dat.DayOfWeek == DayOfWeek.Sunday)
                    weekEndDays++;
                else
                    retVal++;

                dat = dat.AddDays(1);
            }
            return retVal;
        }

        private DmsWorkflowTable getWorkflowTable(bool overDueNodes,bool overDueDiagrams,int reminderTime)
        {
            // Nodes are checked against their wait limit and diagrams against their begin limit;
            // the in-code overdue test below reads the same columns through readNodeInternal.
            string timeLimit = overDueNodes ? "wf_alert_wait" : "wf_alert_begin";
            // Keeps rows whose limit is set (not -1) and whose runtime has reached the limit minus
            // reminderTime. Example: limit 600, reminderTime 60 and runtime 550 give 540 <= 550,
            // so the row is returned although it is not yet overdue.
            string whereOverDue = string.Format(" {1} <> -1 " +
            " AND (CASE WHEN {1}-{0} <= (DATEDIFF(n, '18991230', GETDATE()) - wf_activate) THEN 1 ELSE 0 END) = 1", reminderTime, timeLimit);

            // Runtime is the minutes from the query's base date to now, minus wf_activate. Node
            // mode takes only the current step of each flow (wf_is_next = 1, non-zero node id);
            // diagram mode takes the node-0 rows that stand for whole workflows.
            string workflowThreads = string.Format("SELECT *, (DATEDIFF(n, '18991230', GETDATE()) - wf_activate) wf_runtime FROM {0} " +
                "WHERE {2} AND {1} ORDER BY wf_flowid, wf_nodeid", m_archive.GetTableName(Tables.WorkflowDocuments),
                whereOverDue, overDueNodes ? "wf_nodeid <> 0 AND wf_is_next = 1" : "wf_nodeid = 0");

            DataTable dtWorkflowThreads = m_archive.GetDataTable(workflowThreads);

            DmsWorkflowTable retVal = new DmsWorkflowTable();

            foreach (DataRow row in dtWorkflowThreads.Rows)
            {
                DataRowEx xRow = (DataRowEx)row;
                DmsWorkflowNode node = readNodeInternal(xRow);
                DmsWorkflowRowFlags dmsWrFlags = DmsWorkflowRowFlags.Normal;
                
                //runtime in minutes.
                int rt = (int)xRow.GetValue("wf_runtime");
         
                int st = 0;
                // Only the weekend count is used here; the weekday count that is returned is
                // discarded.
                countWeekDays(node.EnterDate, DateTime.Now, ref st);
                
                // Flag bit 128 leaves weekends out of the runtime, removing 1440 minutes per
                // weekend day, so a runtime of 5000 with 2 weekend days becomes 2120.
                if ((node.Flags & 128) == 128)
                {
                    rt = rt - ((st * 60) * 24);
                }
                
                // Rows below the overdue threshold are still added, marked Normal, because SQL
                // already placed them inside the reminder window.
                if (node is DmsWorkflowDiagram)
                {
                    if (rt >= ((DmsWorkflowDiagram)node).TimeLimit)
                    {
                        dmsWrFlags = DmsWorkflowRowFlags.Overdue;
                    }
                }
                else
                {
                    if (rt >= node.AlertWait)
                    {
                        dmsWrFlags = DmsWorkflowRowFlags.Overdue;
                    }
                }

                retVal.AddRow(new DmsWorkflowTableRow(node, dmsWrFlags, retVal));
            }

            return retVal;
        }

        /// <summary>
        /// Node id 0 marks a workflow head, which is built as a diagram holding its overall time
        /// limit and the user to alert; missing columns take the defaults given.
        /// </summary>
        private DmsWorkflowNode readNodeInternal(DataRowEx row)
        {
            DmsWorkflowNode retVal = null;

            int wf_nodeid = (int)row.GetValue("wf_nodeid", 0);

            if (wf_nodeid == 0)
            {
                retVal = new DmsWorkflowDiagram();
                ((DmsWorkflowDiagram)retVal).TimeLimit = (int)row.GetValue("wf_alert_begin", -1);
                ((DmsWorkflowDiagram)retVal).TimeLimitUserID = (int)row.GetValue("wf_alert_to", -1);
            }
            else
                retVal = new DmsWorkflowNode();

                // These assignments run for diagrams and plain nodes alike.
                retVal.WorkflowID = (int)row.GetValue("wf_flowid", 0);
                retVal.NodeID = (int)row.GetValue("wf_nodeid", 0);
                retVal.NodeType = (int)row.GetValue("wf_node_type", 0);
                retVal.Name = (string)row.GetValue("wf_name", "");
                retVal.Flags = (int)row.GetValue("wf_nodeflags", 0);
                retVal.Comment = (string)row.GetValue("wf_comment", "");
                retVal.AlertWait = (int)row.GetValue("wf_alert_wait", -1);
                retVal.PosX = (int)row.GetValue("pos_x", 0);
                retVal.PosY = (int)row.GetValue("pos_y", 0);
                retVal.Priority = (int)row.GetValue("wf_prio", 0);
                retVal.UserTerminate = (string)row.GetValue("wf_userterminate", "");
                retVal.ObjectID = (int)row.GetValue("wf_eloobjid", 0);
                retVal.IsNext = (bool)row.GetValue("wf_is_next", false);

                // A missing activation or termination value passes -1 to convertELODate.
                retVal.EnterDate = m_archive.convertELODate((int)row.GetValue("wf_activate", -1));
                retVal.FinishDate = m_archive.convertELODate((int)row.GetValue("wf_terminate", -1));

            return retVal;

        }

        public override DmsWorkflowNode[] GetActiveNodes()
        {
            // Returns the current step of every workflow in no set order; node-0 rows with
            // wf_is_next set come back as diagrams.
            string sqlNextSteps = string.Format("SELECT * FROM {0} WHERE wf_is_next = 1", m_archive.GetTableName(Tables.WorkflowDocuments));

            DataTable dtNextSteps = m_archive.GetDataTable(sqlNextSteps);

            List<DmsWorkflowNode> retVal = new List<DmsWorkflowNode>();

            foreach (DataRow row in dtNextSteps.Rows)
            {
                DmsWorkflowNode node = readNodeInternal((DataRowEx)row);

                retVal.Add(node);
            }

            return retVal.ToArray();
        }

        public override DmsWorkflowTable GetOverdueDiagrams(int reminderTime)
        {
            return getWorkflowTable(false, true, reminderTime);
        }

        public override DmsWorkflowTable GetOverdueNodes(int reminderTime)
        {
            return getWorkflowTable(true, false, reminderTime); 
        }

        public override DmsWorkflowDiagram GetTemplateDiagram(int templateID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override DmsWorkflowDiagram ReadWorkflow(int workflowID)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override DmsWorkflowDiagram SaveWorkflow(DmsWorkflowDiagram workflowDiagram)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override DmsWorkflowNode SaveWorkflowNode(DmsWorkflowNode workflowNode)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        class DateTimeManager
        {
            public enum DateInterval
            {
                Second,
                Minute,
                Hour,
                Day,
                Week,
                Month,
                Quarter,
                Year
            }
            /// <summary>
            /// Subtracts the ticks and truncates toward zero in the chosen unit, counting months,
            /// quarters and years as 30, 90 and 365 whole days. So 100 days gives 3 months, 1
            /// quarter and 0 years, and a negative span gives negative results.
            /// </summary>
            public static long DateDiff(DateInterval Interval, DateTime StartDate, DateTime EndDate)
            {
                long lngDateDiffValue = 0;

                TimeSpan TS = new TimeSpan(EndDate.Ticks - StartDate.Ticks);

                switch (Interval)
                {
                    case DateInterval.Day:
                        lngDateDiffValue = (long)TS.Days;
                        break;
                    case DateInterval.Hour:
                        lngDateDiffValue = (long)TS.TotalHours;
                        break;
                    case DateInterval.Minute:
                        lngDateDiffValue = (long)TS.TotalMinutes;
                        break;
                    case DateInterval.Month:
                        lngDateDiffValue = (long)(TS.Days / 30);
                        break;
                    case DateInterval.Quarter:
                        lngDateDiffValue = (long)((TS.Days / 30) / 3);
                        break;
                    case DateInterval.Second:
                        lngDateDiffValue = (long)TS.TotalSeconds;
                        break;
                    case DateInterval.Week:
                        lngDateDiffValue = (long)(TS.Days / 7);
                        break;
                    case DateInterval.Year:
                        lngDateDiffValue = (long)(TS.Days / 365);
                        break;
                }
                return (lngDateDiffValue);
            }
        }
    }
}

/*
 * Exercises the workflow side of ELOIXWrapperXpo against the shared Repository fixture. Templates
 * are written, then read back by id, guid and name, and rewritten. Flows are then started,
 * compiled or extended on fresh entries and driven node by node. Each test builds its own template
 * and entry with a random suffix in the name, so tests sharing the fixture's repository do not
 * pick up each other's data by name. Some assertions bypass the wrapper and read or seed the
 * database through repo.Database.
 */
using System;
using System.Linq;
using Belveza.Runtime.Wrappers.ELOIndexServerBS;
using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using EloixClient.IndexServer;
using Xunit;

namespace Belveza.Runtime.Wrappers.ELO.Xpo.Tests
{
    /// <summary>Workflow templates and diagrams, running workflows, ELO Flows.</summary>
    public class WorkflowTests : IClassFixture<Repository>
    {
        /// <summary>
        /// xUnit's class fixture hands the same Repository to every test of this class, so rows
        /// written by one test stay in the database for the others.
        /// </summary>
        private readonly Repository repo;
        private ELOIXWrapperXpo IX => repo.IX;

        public WorkflowTests(Repository repo) => this.repo = repo;

        // Start -> Review -> Approve
        private ELOWorkflowDiagram WriteTemplate(string name)
        {
            // Node ids are set by hand because the successor matrix refers to nodes by Id, not by
            // list position; the other tests rely on 1 being Review and 2 being Approve.
            var diagram = new ELOWorkflowDiagram { Name = name, Type = WorkflowType.Template };
            diagram.Nodes.Add(new ELOWorkflowNode { Id = 0, Name = "Start" });
            diagram.Nodes.Add(new ELOWorkflowNode { Id = 1, Name = "Review", UserName = "Administrator" });
            diagram.Nodes.Add(new ELOWorkflowNode { Id = 2, Name = "Approve", UserName = "Everyone;G" });
            // Two links only, so the flow is a straight line with no branch.
            diagram.InnerDiagram.matrix = new WFNodeMatrix { assocs = new[] { new WFNodeAssoc { nodeFrom = 0, nodeTo = 1 }, new WFNodeAssoc { nodeFrom = 1, nodeTo = 2 } } };
            // The diagram is returned after the write so callers can read its ID and Guid from it.
            IX.WriteWorkflowDiagram(diagram);
            return diagram;
        }

        /// <summary>
        /// Creates an entry under the node addressed as "1" and returns its GUID, which the tests
        /// pass as the entry key to StartWorkflow, CompileWorkflow and GetWorkflowTable.
        /// </summary>
        private string NewEntry()
        {
            ELORepositoryNode node = IX.CreateNode("1");
            node.ShortName = "Invoice " + Guid.NewGuid().ToString("N");
            IX.WriteNode(node);
            return node.GUID;
        }

        /// <summary>
        /// A random name keeps lookups such as GetWorkflowTemplates(name).Single() unambiguous in a
        /// repository shared by every test.
        /// </summary>
        private static string NewName() => "Review " + Guid.NewGuid().ToString("N");

        /// <summary>
        /// Runs one flow from start to end: Review is next after starting, taking it locks it,
        /// forwarding by name moves to Approve, and confirming Approve leaves no next node.
        /// </summary>
        [Fact]
        public void CallerRunsATemplateOnAnEntryToTheEnd()
        {
            string name = NewName();
            ELOWorkflowDiagram template = WriteTemplate(name);
            string entry = NewEntry();

            // The template is chosen by name; the returned flow id is passed on as an int or as a
            // string, depending on the method.
            int flow = IX.StartWorkflow(entry, name, "Invoice review");
            Assert.Equal(new[] { 1 }, IX.GetNextWorkflowNodeIds(flow.ToString()));
            Assert.Equal("Review", IX.GetNextWorkflowNode(flow).Name);
            Assert.Equal("Invoice review", IX.GetWorkflowTable(WorkflowType.ActiveWorkflowInstance, entry).Single().Name);

            IX.TakeWorkflowNode(flow, 1, "Administrator", true);
            // The lock is checked straight in workflowactivedoc since the wrapper call returns
            // nothing to check; the test expects owner 1 after taking as Administrator.
            Assert.Equal(1, repo.Database.Scalar($"select wf_locked_owner from workflowactivedoc where wf_flowid = {flow} and wf_nodeid = 1"));
            // The successor is found by its name and its node id is returned, here 2 for Approve.
            Assert.Equal(2, IX.ForwardWorkflow(flow, "Approve"));
            Assert.Equal(9999, IX.GetWorkflowNode(flow, 2).UserId);

            // Confirming the last node ends the flow, so the id list is empty and the next node is
            // null, while the template stays findable by name.
            IX.ConfirmWorkflow(flow.ToString(), "2");
            Assert.Empty(IX.GetNextWorkflowNodeIds(flow.ToString()));
            Assert.Null(IX.GetNextWorkflowNode(flow));
            Assert.Equal(template.ID, IX.GetWorkflowTemplates(name).Single().ID);

            // written as completed, the flow keeps its id; a new completed one takes the next
            ELOWorkflowDiagram done = IX.GetWorkflowDiagram(flow.ToString());
            done.Type = WorkflowType.CompletedInstance;
            IX.WriteWorkflowDiagram(done);
            Assert.Equal(flow, done.ID);
            // A completed instance needs no more than a Start node; its id is only required to be
            // greater than flow, not exactly flow + 1.
            var fresh = new ELOWorkflowDiagram { Name = name, Type = WorkflowType.CompletedInstance, Nodes = { new ELOWorkflowNode { Id = 0, Name = "Start" } } };
            IX.WriteWorkflowDiagram(fresh);
            Assert.True(fresh.ID > flow);
        }

        /// <summary>
        /// One template whose condition node 2 leads to Large (3) or Small (4) is reused for three
        /// cases; each case rewrites the condition, starts a flow on a new entry with its own key
        /// values and confirms Review.
        /// </summary>
        [Fact]
        public void ConditionOnANumberLineChoosesTheBranch()
        {
            var mask = new ELODocMask { Number = -1, Name = "Order", Flags = DocMaskFlags.DOCSORD | DocMaskFlags.SEARCHSORD };
            mask.Lines.Add(new ELODocMaskLine { Name = "AMOUNT", Type = LineType.Numeric, Max = 20 });
            mask.Lines.Add(new ELODocMaskLine { Name = "STATE", Max = 20 });
            IX.WriteMask(mask);
            // Start -> Review -> AMOUNT>1000 ? Large : Small
            string name = NewName();
            var diagram = new ELOWorkflowDiagram { Name = name, Type = WorkflowType.Template };
            diagram.Nodes.Add(new ELOWorkflowNode { Id = 0, Name = "Start" });
            diagram.Nodes.Add(new ELOWorkflowNode { Id = 1, Name = "Review", UserName = "Administrator" });
            diagram.Nodes.Add(new ELOWorkflowNode { Id = 2, Name = "Check", NodeType = (int)WorkflowNodeType.Condition, YesNoCondition = "AMOUNT>1000" });
            diagram.Nodes.Add(new ELOWorkflowNode { Id = 3, Name = "Large", UserName = "Administrator" });
            diagram.Nodes.Add(new ELOWorkflowNode { Id = 4, Name = "Small", UserName = "Administrator" });
            // Node 2 gets two successors, 3 and 4, which is what makes it a branch.
            diagram.InnerDiagram.matrix = new WFNodeMatrix { assocs = new[] { (0, 1), (1, 2), (2, 3), (2, 4) }.Select(a => new WFNodeAssoc { nodeFrom = a.Item1, nodeTo = a.Item2 }).ToArray() };

            // a text line compares ignoring case
            foreach ((string condition, string amount, string state, int branch) in new[] { ("AMOUNT>1000", "5000", "", 3), ("AMOUNT>1000", "12", "", 4), ("STATE=open", "12", "OPEN", 3) })
            {
                // The same diagram object is written again on each pass, and StartWorkflow by name
                // then runs with the new condition.
                diagram.Nodes[2].YesNoCondition = condition;
                IX.WriteWorkflowDiagram(diagram);
                ELORepositoryNode node = IX.CreateNode("1");
                node.ShortName = "Order " + amount;
                // mask.Number is read only after WriteMask, so the entries use whatever number the
                // write leaves on the mask.
                node.MaskID = mask.Number;
                node.Keys.SetValue("AMOUNT", amount);
                node.Keys.SetValue("STATE", state);
                IX.WriteNode(node);
                int flow = IX.StartWorkflow(node.GUID, name, null);
                // Confirming Review moves on to the condition node, and the next ids already show
                // the branch it chose.
                IX.ConfirmWorkflow(flow.ToString(), "1");
                // AMOUNT 5000 > 1000 leads to 3, AMOUNT 12 leads to 4, and STATE=open against the
                // stored OPEN leads to 3.
                Assert.Equal(new[] { branch }, IX.GetNextWorkflowNodeIds(flow.ToString()));
            }
        }

        /// <summary>
        /// Checks that a stored template keeps its node order and successor pairs, that a single
        /// node can be read alone, and that id, guid and name all resolve to the same head.
        /// </summary>
        [Fact]
        public void TemplateIsStoredWithNodesAndSuccessorsAndFoundEveryWay()
        {
            string name = NewName();
            ELOWorkflowDiagram template = WriteTemplate(name);

            ELOWorkflowDiagram read = IX.GetWorkflowDiagram(template.Guid, WorkflowType.Template);
            Assert.Equal(name, read.Name);
            Assert.Equal(new[] { "Start", "Review", "Approve" }, read.Nodes.Select(n => n.Name));
            Assert.Equal(new[] { "0>1", "1>2" }, read.InnerDiagram.matrix.assocs.Select(a => a.nodeFrom + ">" + a.nodeTo));
            // The third argument limits the read to node "1", so only Review comes back.
            Assert.Equal("Review", IX.GetWorkflowDiagram(template.ID.ToString(), WorkflowType.Template, "1").Nodes.Single().Name);
            Assert.Equal(template.ID, IX.FindWorkflowDiagrams(WorkflowType.Template, name).Single().ID);
            foreach (string key in new[] { template.ID.ToString(), template.Guid, name })
            {
                Assert.Equal(template.Guid, IX.ResolveWorkflowHead(key, WorkflowType.Template).wfguid);
                Assert.Equal(template.ID, IX.GetWorkflowDiagram(key, WorkflowType.Template).ID);
            }

            // written again: the same template with the changed node, without the removed one
            read.Nodes[1].Comment = "check the amount";
            // RemoveAt works on list position, and position 2 here holds Approve.
            read.Nodes.RemoveAt(2);
            IX.WriteWorkflowDiagram(read);
            Assert.Equal(template.ID, read.ID);
            ELOWorkflowDiagram again = IX.GetWorkflowDiagram(template.Guid, WorkflowType.Template);
            Assert.Equal("check the amount", again.Nodes[1].Comment);
            Assert.Equal(2, again.Nodes.Count);
            // Single shows the rewrite changed the template in place instead of adding a second
            // one with the same name.
            Assert.Single(IX.GetWorkflowTemplates(name));
        }

        [Fact]
        public void CompiledWorkflowStandsOnTheEntryWithoutAnActiveNode()
        {
            string name = NewName();
            WriteTemplate(name);
            string entry = NewEntry();

            // Unlike StartWorkflow, compiling puts an instance with all three template nodes and
            // the given name on the entry, but no node is left active to work on.
            int flow = IX.CompileWorkflow(entry, name, "Compiled");
            ELOWorkflowDiagram instance = IX.GetWorkflowTable(WorkflowType.ActiveWorkflowInstance, entry).Single();
            Assert.Equal(flow, instance.ID);
            Assert.Equal("Compiled", instance.Name);
            Assert.Equal(3, instance.Nodes.Count);
            Assert.Empty(IX.GetNextWorkflowNodeIds(flow.ToString()));
        }

        [Fact]
        public void NodeInsertedAfterAndBeforeTakesItsPlaceInTheFlow()
        {
            string name = NewName();
            WriteTemplate(name);
            int flow = IX.StartWorkflow(NewEntry(), name, null);

            // The anchor is found by name or by id string. 1 places the new node after the anchor
            // and 0 places it before, as the links below show. An unknown anchor gives -1 instead
            // of throwing.
            int check = IX.InsertWorkflowNode(flow, "Review", 1, true, "Check", "Administrator", "after review");
            int sign = IX.InsertWorkflowNode(flow, "2", 0, true, "Sign", null, "before approve");
            Assert.Equal(-1, IX.InsertWorkflowNode(flow, "Nobody", 1, true, "X", null, null));
            // Check after Review turns 1>2 into 1>check and check>2; Sign before Approve then
            // turns check>2 into check>sign and sign>2.
            Assert.Equal(new[] { "0>1", $"1>{check}", $"{check}>{sign}", $"{sign}>2" },
                IX.GetWorkflowDiagram(flow.ToString()).InnerDiagram.matrix.assocs.Select(a => a.nodeFrom + ">" + a.nodeTo).OrderBy(s => s));

            Assert.Equal(-1, IX.ForwardWorkflow(flow, "Approve")); // not a successor of the active node
            // Forwarding follows the new chain from Review to Check to Sign, each step returning
            // the id InsertWorkflowNode handed out.
            Assert.Equal(check, IX.ForwardWorkflow(flow, "Check"));
            Assert.Equal(sign, IX.ForwardWorkflow(flow, "Sign"));
        }

        [Fact]
        public void UnknownTemplatesNodesAndInactiveNodesAreRefused()
        {
            // An unknown template name makes start and compile throw, while the name lookups
            // return null or empty. An unknown guid, an unknown id on write and node 77 on a
            // running flow give ArgumentException instead.
            string entry = NewEntry();
            Assert.Throws<Exception>(() => IX.StartWorkflow(entry, "No such template", null));
            Assert.Throws<Exception>(() => IX.CompileWorkflow(entry, "No such template", null));
            Assert.Null(IX.ResolveWorkflowHead("No such template", WorkflowType.Template));
            Assert.Empty(IX.GetWorkflowTemplates("No such template"));
            Assert.Empty(IX.GetWorkflowDiagram("No such template", WorkflowType.Template).Nodes);
            // The unknown name above yields an empty diagram, but an unknown guid throws.
            Assert.Throws<ArgumentException>(() => IX.GetWorkflowDiagram(Guid.NewGuid().ToString("B").ToUpper(), WorkflowType.Template));
            Assert.Throws<ArgumentException>(() => IX.WriteWorkflowDiagram(new ELOWorkflowDiagram { Type = WorkflowType.Template, ID = 999999 }));

            string name = NewName();
            WriteTemplate(name);
            int flow = IX.StartWorkflow(entry, name, null);
            Assert.Throws<ArgumentException>(() => IX.GetWorkflowNode(flow, 77));
            Assert.Throws<ArgumentException>(() => IX.TakeWorkflowNode(flow, 77));
            // Right after start only Review is active, so Approve cannot be confirmed yet.
            Assert.Throws<Exception>(() => IX.ConfirmWorkflow(flow.ToString(), "2")); // not active yet
            Assert.Throws<Exception>(() => IX.ConfirmWorkflow(flow.ToString(), "77"));
        }

        [Fact]
        public void FlowsIconsAndManualTriggersComeFromTheConfigurations()
        {
            // Seeds two icon rows in groups a and b and two trigger rows. The icons are keyed by
            // cfggroup, and passing group names limits the result to those groups. Of the
            // triggers, only t1, which carries a clientInfo object, is expected back as a manual
            // trigger.
            repo.Database.Scalar("insert into configurations (cfgid, cfgcomponent, cfgkey, cfggroup, cfgvalue) values "
                + "(9001, 'flows_icons', 'icon-data', 'a', '\"AQID\"'), (9002, 'flows_icons', 'icon-data', 'b', '\"BAU=\"'), "
                + "(9003, 'flows', 'trigger', null, '{\"id\":\"t1\",\"clientInfo\":{}}'), (9004, 'flows', 'trigger', null, '{\"id\":\"t2\"}') returning 1");
            Assert.Equal(new byte[] { 1, 2, 3 }, IX.GetFlowsIcons()["a"]);
            Assert.Equal(new[] { "b" }, IX.GetFlowsIcons(new[] { "b" }).Keys);
            Assert.Equal("t1", (string)IX.GetManualTriggerFlows().Single().Values["id"]);
        }

        [Fact]
        public void FlowTilesAskSqlServer()
        {
            // the archive's XPO connection string, given to SQL Server's client without its XpoProvider part
            var config = repo.NewConfig("Administrator", Repository.AdminPassword);
            // Port 1 with a one-second timeout makes the connection fail fast; getting a
            // SqlException, not some other error, shows the calls went through SQL Server's client
            // with the cut-down string.
            config.ConnectionStringArchive = "XpoProvider=MSSqlServer;Data Source=localhost,1;Connect Timeout=1;Encrypt=false";
            // A separate wrapper is built so the fixture's wrapper keeps its own connection
            // string; using disposes it at the end of the test.
            using var ix = new ELOIXWrapperXpo(config);
            Assert.Throws<Microsoft.Data.SqlClient.SqlException>(() => ix.GetAvailableFlowTiles());
            Assert.Throws<Microsoft.Data.SqlClient.SqlException>(() => ix.GetClientFlowTriggers(Guid.NewGuid()));
        }
    }
}

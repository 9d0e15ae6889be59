/*
 * Drives the FrmADCUnitTests window from code: it shows the form, types a folder into the path box
 * and clicks buttons, then reads results back from controls that Example.Find locates by name. The
 * checks cover the tree of unit files and tests, the summary labels after a run, the green or red
 * colour of each node, and the result text shown when a node is selected.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ADCUnit.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// Clicks refresh so the tree is built from the folder before the form is returned; the
        /// caller disposes it.
        /// </summary>
        private static FrmADCUnitTests OpenOn(string folder)
        {
            var form = new FrmADCUnitTests();
            form.Show();
            Example.Find<TextBox>(form, "txtADCDirectoryPath").Text = folder;
            Example.Find<Button>(form, "btnRefresh").PerformClick();
            return form;
        }

        private static IEnumerable<TreeNode> Nodes(TreeNode node)
        {
            // Yields the node itself and then, recursively, every descendant, so checks cover the
            // root, the file nodes and the test nodes.
            return new[] {node}.Concat(node.Nodes.Cast<TreeNode>().SelectMany(Nodes));
        }

        [Fact]
        public void RefreshThenRunShowsTheExampleResults()
        {
            using (FrmADCUnitTests form = OpenOn(Example.Folder))
            {
                TreeNode root = Example.Find<TreeView>(form, "tvwTests").Nodes[0];
                // The root's text reports how many unit files were found.
                Assert.Equal("4 Unit test files", root.Text);
                Assert.Equal(new[] {"basic.xml", "cases.xml", "fake.xml", "nodes.xml"},
                    root.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t));
                // The 9 test nodes, summed over the four files, match the 9 tests counted by the
                // run labels.
                Assert.Equal(9, root.Nodes.Cast<TreeNode>().Sum(n => n.Nodes.Count));
                Assert.Contains(Nodes(root), n => n.Text == "With a multiple question shows the title");

                Example.Find<Button>(form, "btnRunAllTests").PerformClick();

                Assert.Equal("9 --- SUCCESS ----", Example.Find<Label>(form, "lblSuccessCount").Text);
                Assert.Equal("0 --- FAILED ----", Example.Find<Label>(form, "lblFailureCount").Text);
                // The run time varies, so only its shape of digits and dots is matched.
                Assert.Matches(@"^9 / 9 tests was run in [\d.]+ms\. \(32 asserts\)$", Example.Find<Label>(form, "lblRunCount").Text);
                Assert.All(Nodes(root), n => Assert.Equal(Color.Green, n.ForeColor));
            }
        }

        [Fact]
        public void RunAgainstFakesColoursEachNodeAndSelectionShowsItsResults()
        {
            // Resources are deleted from a copy, leaving Example.Folder intact for other tests.
            string copy = Example.Copy();
            Directory.Delete(Path.Combine(copy, "resources"), true);

            using (FrmADCUnitTests form = OpenOn(copy))
            {
                Example.Find<CheckBox>(form, "chkAgainstFakes").Checked = true;
                Example.Find<Button>(form, "btnRunAllTests").PerformClick();

                // Only the fake output and the unknown output do without the resources.
                Assert.Equal("2 --- SUCCESS ----", Example.Find<Label>(form, "lblSuccessCount").Text);
                Assert.Equal("7 --- FAILED ----", Example.Find<Label>(form, "lblFailureCount").Text);
                var tree = Example.Find<TreeView>(form, "tvwTests");
                TreeNode root = tree.Nodes[0];
                // The root is red because some tests fail; fake.xml, whose tests all pass, stays
                // green, while basic.xml turns red.
                Assert.Equal(Color.Red, root.ForeColor);
                TreeNode fake = root.Nodes.Cast<TreeNode>().Single(n => n.Text == "fake.xml");
                TreeNode basic = root.Nodes.Cast<TreeNode>().Single(n => n.Text == "basic.xml");
                Assert.Equal(Color.Green, fake.ForeColor);
                Assert.Equal(Color.Red, basic.ForeColor);
                Assert.Equal(new[] {Color.Red, Color.Red, Color.Red, Color.Green},
                    basic.Nodes.Cast<TreeNode>().Select(n => n.ForeColor));

                // Selecting the first failed test of basic.xml fills the result box with its
                // title, the engine error and the text "missingFile".
                tree.SelectedNode = basic.Nodes[0];
                string shown = Example.Find<TextBox>(form, "txtTestResult").Text;
                Assert.StartsWith("The default output lists the responses", shown);
                Assert.Contains("The file `static/style.css` does not exist", shown);
                Assert.Contains("missingFile", shown);
            }
        }
    }
}

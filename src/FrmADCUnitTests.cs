using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ADCUnit.Units;
using ADCUnit.Properties;
using Microsoft.Win32;

namespace ADCUnit
{
    public partial class FrmADCUnitTests : Form
    {
        #region Structures

        /// <summary>
        /// Boxed into TreeNode.Tag. It pairs a test with its latest result.
        /// </summary>
        struct TreeNodeData
        {
            public ITest Test;
            public ITestResult Result;
        }

        #endregion

        #region Fields

        // Usefull constants
        const string RegistryKeyBase = "Software\\Example Author\\ADCUnitTests\\";
        const string RegistryKeyMruFolder = "LastFolder";

        // Counters used by tests
        int _testsCount;
        /// <summary>
        /// These four counters are reset at each run, while _testsCount changes only on tree load.
        /// </summary>
        int _successCount;
        int _failureCount;
        double _duration;
        int _assertCount;

        #endregion

        #region Properties

        /// <summary>
        /// Exposes the hidden ActiveX tester control placed on this form.
        /// </summary>
        public AxADCEngineTesterLib.AxADCEngineTester ADCEngineTester
        {
            get { return adcEngineTester; }
        }

        #endregion

        #region Constructors

        public FrmADCUnitTests()
        {
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// From a console, Init is skipped, so no registry lookup, tree load or message box happens
        /// at construction.
        /// </summary>
        public FrmADCUnitTests(bool FromConsole)
        {
            InitializeComponent();

            if (!FromConsole) Init();
        }

        #endregion

        #region Init

        private void Init()
        {
            // Try to retrieve path from registry
            string lastFolder = ReadRegKey(RegistryKeyBase,RegistryKeyMruFolder);

            // ReadRegKey returns "" for a missing key, a missing value or any error. An empty
            // string therefore means no remembered folder.
            if (lastFolder != "" && Directory.Exists(lastFolder))
            {
                // Set path
                txtADCDirectoryPath.Text = lastFolder;

                // Load treeview
                LoadTreeview();
            }
        }

        #endregion

        #region Registry Management

        /// <summary>
        /// Open a registry key and returns the content of a value name.
        /// </summary>
        /// <param name="path">Path of the registry key</param>
        /// <param name="subKey">Name of the value to get</param>
        /// <returns>String containing value</returns>
        private static string ReadRegKey(string path, string subKey)
        {
            try
            {
                // Open key
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(path);

                // A missing key or a missing value yields "".
                if (rk == null) return "";

                // Read value content
                string result = (rk.GetValue(subKey) ?? "").ToString();

                rk.Close();

                return result;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Write value in registry. Registry will be created if missing.
        /// </summary>
        /// <param name="path">Registry key path</param>
        /// <param name="subKey">Value to write</param>
        /// <param name="value">Content of the value</param>
        /// <param name="kind">Type of value to write</param>
        private static void WriteRegKey(string path, string subKey, string value, RegistryValueKind kind )
        {
            // Any failure to create or write the key is ignored, so the folder is simply not
            // remembered for the next start.
            try
            {
                // Create key
                RegistryKey rk = Registry.LocalMachine.CreateSubKey(path);

                if (rk == null) return;

                // Write value
                rk.SetValue(subKey,value, kind);

                rk.Close();
            }
            catch 
            {
            }
        }

        #endregion

        #region GUI Events

        private void BtnBrowseClick(object sender, EventArgs e)
        {
            // Create folder browse dialog
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog
                                                          {
                                                              Description = Resources.FrmADCUnitTests_BtnBrowseClick_Please_select_the_ADC_folder,
                                                              ShowNewFolderButton = false
                                                          };
            if (txtADCDirectoryPath.Text != "") folderBrowserDialog.SelectedPath = txtADCDirectoryPath.Text;

            // Show folder browse dialog
            DialogResult dialogResult = folderBrowserDialog.ShowDialog();

            // The folder is saved to the registry only when the dialog was confirmed and the
            // folder still exists.
            if (dialogResult == DialogResult.OK && Directory.Exists(folderBrowserDialog.SelectedPath))
            {
                // Save path to registry
                WriteRegKey(RegistryKeyBase, RegistryKeyMruFolder, folderBrowserDialog.SelectedPath, RegistryValueKind.String);

                txtADCDirectoryPath.Text = folderBrowserDialog.SelectedPath;

                // Load treeview
                LoadTreeview();
            }
        }

        private void BtnRefreshClick(object sender, EventArgs e)
        {
            LoadTreeview();
        }

        private void LoadTreeview()
        {
            // The root node is created by the designer. All tree code assumes it is always
            // Nodes[0].
            TreeNode rootNode = tvwTests.Nodes[0];
            rootNode.Nodes.Clear();
            // The test count is reset before validation, so a failed load leaves it at zero.
            _testsCount = 0;
            
            string adcPath = txtADCDirectoryPath.Text;
            
            // Verify ADC path
            if (adcPath == "" || !Directory.Exists(adcPath))
            {
                MessageBox.Show(Resources.FrmADCUnitTests_LoadTreeview_Please_select_an_existing_ADC_folder);
                return;
            }

            // Verify Config path
            string configFilePath = adcPath + "\\Config.xml"; 
            if (!File.Exists(configFilePath))
            {
                MessageBox.Show(Resources.FrmADCUnitTests_LoadTreeview_Cannot_the_found_the__Config_xml__file);
                return;
            }

            // Verify Tests path
            string testsPath = adcPath + "\\Tests\\";
            if (!Directory.Exists(testsPath))
            {
                MessageBox.Show(String.Format(Resources.FrmADCUnitTests_LoadTreeview_The__Tests__directory_doesn_t_exist, testsPath));
                return;
            }

            string testUnitsPath = testsPath + "Units\\";
            if (!Directory.Exists(testUnitsPath))
            {
                MessageBox.Show(String.Format(Resources.FrmADCUnitTests_LoadTreeview_The___Tests_Units__doesn_t_exist, testUnitsPath));
                return;
            }

            // Load cases
            string testCasesPath = testsPath + "Cases\\";
            // The Cases folder is optional. Units are still loaded without it.
            if (Directory.Exists(testCasesPath))
            {
                CasesManager.LoadDefaultInstance(testCasesPath);
            }

            string[] files = Directory.GetFiles(testUnitsPath,"*.xml");

            foreach(string filePath in files)
            {
                // Load tester
                ITester tester = new Units.Tester();
                // Each unit file gets its own Tester, loaded together with the shared Config.xml.
                tester.Load(configFilePath, filePath);

                // Create unit node
                FileInfo fileInfo = new FileInfo(filePath);
                var unitNode = new TreeNode(fileInfo.Name);
                
                // Create all tests nodes
                foreach(ITest test in tester.Tests)
                {
                    // Update counters
                    _testsCount++; 

                    var nodeData = new TreeNodeData {Test = test};
                    // An empty description falls back to the test Id as the node label.
                    // BuildResultOutput uses the same rule.
                    string nodeDescription = test.Description == "" ? test.Id : test.Description;
                    var testNode = new TreeNode(nodeDescription) {Tag = nodeData };
                    
                    // Add test node to unit node
                    unitNode.Nodes.Add(testNode);
                }

                // Add unit node to root node
                rootNode.Nodes.Add(unitNode);
            }

            // Change root node text
            if (rootNode.Nodes.Count > 0) rootNode.Text = rootNode.Nodes.Count + Resources.FrmADCUnitTests_LoadTreeview__test_files;
            else rootNode.Text = Resources.FrmADCUnitTests_LoadTreeview_No_test_file;
            
            rootNode.ExpandAll();
        }

        /// <summary>
        /// Update this form counters: success counter, failure counter, run counter
        /// </summary>
        /// <param name="results">Test results</param>
        void UpdateCounters(ICollection<ITestResult> results)
        {
            lblSuccessCount.Text = _successCount + Resources.FrmADCUnitTests_BtnRunAllTestsClick__Success;
            lblFailureCount.Text = _failureCount + Resources.FrmADCUnitTests_BtnRunAllTestsClick__Failed;
            // The denominator is every test loaded, even when only a subtree runs. For example,
            // one selected test out of 12 loaded shows "1 / 12 tests was run in 35ms. (4
            // asserts)".
            lblRunCount.Text = String.Format("{0} / {1} tests was run in {2}ms. ({3} asserts)", results.Count, _testsCount, _duration,_assertCount);

            // Force form update
            Refresh();
        }

        private void BtnRunAllTestsClick(object sender, EventArgs e)
        {
            // Retrieve rootnode
            TreeNode rootNode = tvwTests.Nodes[0];

            // Set node to run based on current selected node
            TreeNode nodeToRun = rootNode;
            // A selected node limits the run to its subtree. A selected test node runs that single
            // test.
            if (tvwTests.SelectedNode != null) nodeToRun = tvwTests.SelectedNode;

            // Init counters
            _successCount = 0;
            _failureCount = 0;
            _duration = 0;
            _assertCount = 0;

            var results = new List<ITestResult>();

            // Greys the whole tree first, so colours left over from an earlier run are not
            // mistaken for current results.
            MarkTreeViewAsRunning();

            txtTestResult.Text = "Running...";

            // Init status bar
            UpdateCounters(results);

            // Run tests
            RunTest(nodeToRun, ref results);

            // Update status bar
            UpdateCounters(results);

            ShowResult(nodeToRun);

            // No results means the chosen node held no runnable test.
            if (results.Count == 0)
            {
                MessageBox.Show(Resources.FrmADCUnitTests_BtnRunAllTestsClick_No_test_to_run);
            }
        }

        void MarkTreeViewAsRunning()
        {
            MarkTreeViewState(tvwTests.Nodes[0], Color.Gainsboro, true);
        }

        /// <summary>
        /// Recursive method to set a state to all tree nodes
        /// </summary>
        /// <param name="node">Tree node from which to start</param>
        /// <param name="foreColor">Foreground color used to mark node</param>
        /// <param name="recursive">false, mark only first link of children, true mark all</param>
        private static void MarkTreeViewState(TreeNode node, Color foreColor, bool recursive)
        {
            node.ForeColor = foreColor;

            // With recursive false only the given node is coloured, never its children.
            if (!recursive || node.Nodes.Count <= 0)
                return;

            foreach(TreeNode child in node.Nodes)
            {
                MarkTreeViewState(child, foreColor, true);
            }
        }

        bool RunTest(TreeNode node, ref List<ITestResult> results)
        {
            bool retValSuccess = true;

            // Marks just this node dark grey while it runs. Its children keep the grey set by
            // MarkTreeViewAsRunning until each one is reached.
            MarkTreeViewState(node, Color.DarkGray, false);
            
            if (node.Nodes.Count > 0)
            {
                // Run children
                foreach(TreeNode childNode in node.Nodes )
                {
                    // RunTest is called before the flag is tested, so every child still runs after
                    // an earlier sibling has failed.
                    if (!RunTest(childNode, ref results))
                    {
                        retValSuccess = false;
                    }
                }

                // Mark node status
                MarkTreeViewState(node, retValSuccess?Color.Green:Color.Red, false);

                // Collapse or expand node
                if (node != tvwTests.Nodes[0])      // Ignore root node
                {
                    if (retValSuccess) node.Collapse();
                    else node.Expand();
                }

                // Refresh treeview to display immediatly progression
                tvwTests.Refresh();

                return retValSuccess;
            }
            else
            {
                // Execute test on this node if exists
                if (node.Tag != null)
                {
                    // TreeNodeData is a struct, so this cast unboxes a copy. Setting Result
                    // changes only the copy until it is written back to the Tag below.
                    TreeNodeData tag = (TreeNodeData) node.Tag;

                    if (tag.Test != null)
                    {
                        ITest test = tag.Test;

                        // The fake setting is copied onto each test just before it runs.
                        test.TestAgainstFake = chkAgainstFakes.Checked;

                        // Each test gets a new ADCEngine wrapped around the same hidden tester
                        // control.
                        tag.Result = test.Run( new ADCEngine(adcEngineTester));
                        
                        // Re-boxes the updated copy into the node. Without this the result is lost
                        // and BuildResultOutput finds no result for the node.
                        node.Tag = tag;

                        // Update counters
                        if (tag.Result.Success) _successCount++;
                        else _failureCount++;
                        _assertCount += tag.Result.AssertCount;
                        // Duration is the sum of the per-test durations, not the wall time of the
                        // whole run.
                        _duration += tag.Result.Duration;

                        // Mark node as completed
                        MarkTreeViewState(node, tag.Result.Success?Color.Green:Color.Red, false);  

                        // Add result to list and update counters
                        if (results != null)
                        {
                            results.Add(tag.Result);

                            // Counters are redrawn after every test because the run blocks the UI
                            // thread. UpdateCounters calls Refresh to force the repaint.
                            UpdateCounters(results);
                        }

                        return tag.Result.Success;
                    }
                }
                
            }

            // A leaf with no tag or no test counts as a failure. A file node with no tests, or a
            // root with no files, therefore turns red and adds no result.
            return false;
        }

        /// <summary>
        /// Display result of node selected in treeview
        /// </summary>
        /// <param name="node"></param>
        private void ShowResult(TreeNode node)
        {
            // Show selected node
            node.EnsureVisible();

            txtTestResult.Text = BuildResultOutput(node);
        }

        /// <summary>
        /// Recursive function to generate output for test node
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        string BuildResultOutput(TreeNode node)
        {
            string result = "";

            if (node.Nodes.Count > 0)
            {
                // File line
                if (node.Parent == tvwTests.Nodes[0])
                {
                    result = result + "FILENAME: " + node.Text + "\r\n";
                }

                // Concatenates the output of all children in tree order, so a file node lists
                // every test result beneath its header.
                return node.Nodes.Cast<TreeNode>().Aggregate(result, (current, treeNode) => current + BuildResultOutput(treeNode));
            }

            if (node.Tag != null)
            {
                var tag = (TreeNodeData) node.Tag;

                // Tests that have not run yet have no result and add nothing to the output.
                if (tag.Result != null)
                    result = BuildResultOutput(tag.Result);
            }

            return result;
        }

        /// <summary>
        /// Function to generate output for a ITestResult
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        string BuildResultOutput(ITestResult result)
        {
            var sb = new StringBuilder();

            // Get test name
            string testName = "";
            if (result.Test != null)
            {
                testName = result.Test.Description == "" ? result.Test.Id : result.Test.Description;
            }
             
            // Write test name
            sb.AppendLine(testName);

            sb.AppendLine("");

            // Write ErrorMessage
            if (!result.Success) 
                sb.AppendLine(result.ErrorMessage);

            sb.AppendLine("");

            // Write Duration
            sb.AppendLine("Run in " + result.Duration + "ms");

            sb.AppendLine("");

            return sb.ToString();
        }

        /// <summary>
        /// Display node in output textbox after selection
        /// </summary>
        private void TvwTestsAfterSelect(object sender, TreeViewEventArgs e)
        {
            txtTestResult.Text = "";

            TreeNode node = tvwTests.SelectedNode;

            if (node != null)
            {
                ShowResult(node);
            }
        }

        #endregion
    }
}

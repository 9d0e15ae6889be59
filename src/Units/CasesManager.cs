/*
 * Loads groups of test cases from XML files into a process-wide default manager, keyed by each
 * group's id, and hands out copies of it. LoadDefaultInstance replaces the default with an empty
 * manager and reads every *.xml file in a directory. Each root child named "cases" becomes a Cases
 * list of Case entries registered under its id attribute. GetInstance returns a Clone, and
 * GetCases expands a comma-separated id list, following each group's "cases" attribute, into one
 * flat list.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace ADCUnit.Units
{
    public class CasesManager : ICasesManager
    {
        /// <summary>
        /// Shared default that LoadCasesFile registers into and GetInstance copies;
        /// LoadDefaultInstance reassigns it.
        /// </summary>
        private static CasesManager _defaultInstance = new CasesManager();

        /// <summary>
        /// Maps a group id string to its Cases; registering an id again replaces the earlier group.
        /// </summary>
        private Hashtable _casesCollection = new Hashtable();

        /// <summary>
        /// Private, so instances come only from the static field and Clone.
        /// </summary>
        private CasesManager() { }

        /// <summary>
        /// A group of cases. It is also the accumulator GetCases fills, where it records which
        /// group ids have been merged.
        /// </summary>
        class Cases : List<ICase>, ICases
        {
            private readonly XmlNode _casesNode;

            /// <summary>
            /// Used as a set of ids; the stored value is unused.
            /// </summary>
            private readonly Hashtable _alreadyAdded = new Hashtable();

            public Cases() { }

            public Cases(XmlNode casesNode)
            {
                _casesNode = casesNode;
                // A missing attribute leaves the matching property null.
                if (_casesNode.Attributes != null)
                {
                    if (_casesNode.Attributes["id"] != null)
                    {
                        this.Id = _casesNode.Attributes["id"].Value;
                    }
                    if (_casesNode.Attributes["description"] != null)
                    {
                        this.Description = _casesNode.Attributes["description"].Value;
                    }
                    if (_casesNode.Attributes["cases"] != null)
                    {
                        // Comma-separated ids of other groups, expanded ahead of this group's own
                        // cases.
                        this.UseCases = _casesNode.Attributes["cases"].Value;
                    }
                }

                // Only direct children named "case" are parsed; any other child is ignored.
                foreach (XmlNode child in _casesNode.ChildNodes.Cast<XmlNode>().Where(child => child.Name == "case"))
                {
                    this.Add(new Case(child));
                }
            }

            public string Id { get; private set; }
            public string Description { get; private set; }
            public string UseCases { get; private set; }

            public void MarkHasAlreadyAdded(string casesIds)
            {
                var ids = casesIds.Split(',');
                // The query is lazy, so each ContainsKey check sees ids added earlier in this
                // loop. For "a, b ,a" only a and b are added, and Hashtable.Add never meets a
                // duplicate key.
                foreach (var id in from s in ids select s.Trim() into id where !_alreadyAdded.ContainsKey(id) select id)
                {
                    _alreadyAdded.Add(id, true);
                }
            }

            public bool IsAlreadyAdded(string id)
            {
                return _alreadyAdded.ContainsKey(id);
            }
        }
        
        class Case : ICase
        {
            public Case(XmlNode caseNode)
            {
                if (caseNode.Attributes != null)
                {
                    if (caseNode.Attributes["description"] != null)
                    {
                        this.Description = caseNode.Attributes["description"].Value;
                    }
                    if (caseNode.Attributes["fixture"] != null)
                    {
                        this.Fixture = caseNode.Attributes["fixture"].Value;
                    }
                }

                // A later "arrange" or "asserts" child overwrites an earlier one; other children
                // are ignored.
                foreach (XmlNode childNode in caseNode.ChildNodes)
                {
                    switch (childNode.Name)
                    {
                        case "arrange":
                            this.ArrangeNode = childNode;
                            break;
                        case "asserts":
                            this.AssertsNode = childNode;
                            break;
                    }
                }
            }

            public string Description { get; private set; }

            public string Fixture { get; private set; }

            public XmlNode ArrangeNode { get; private set; }

            public XmlNode AssertsNode { get; private set; }
        }

        #region ICasesManager

        /// <summary>
        /// A file that fails to load or parse is skipped silently.
        /// </summary>
        private static void LoadCasesFile(string casesFilePath)
        {
            var doc = new XmlDocument();
            try
            {
                doc.Load(casesFilePath);
            }
            catch
            {
                return;
            }

            if (doc.DocumentElement != null)
            {
                foreach (var node in doc.DocumentElement.ChildNodes.Cast<XmlNode>().Where(node => node.Name == "cases"))
                {
                    _defaultInstance.RegisterCases(node);
                }
            }
        }

        public static void LoadDefaultInstance(string casesDirPath)
        {
            // Groups from any earlier load are dropped; a null or empty path leaves the manager
            // empty.
            _defaultInstance = new CasesManager();

            if (string.IsNullOrEmpty(casesDirPath))
            {
                return;
            }

            // When two files define the same id, the file loaded last wins.
            var files = Directory.GetFiles(casesDirPath, "*.xml");
            foreach (var file in files)
            {
                LoadCasesFile(file);
            }
        }

        public static ICasesManager GetInstance()
        {
            return _defaultInstance.Clone();
        }

        public bool IsExist(string id)
        {
            return _casesCollection.ContainsKey(id);
        }

        public void RegisterCases(XmlNode casesNode)
        {
            if (casesNode == null) return;
            if (casesNode.Attributes == null) return;
            // A group without an id attribute is ignored.
            if (casesNode.Attributes["id"] == null) return;

            var id = casesNode.Attributes["id"].Value;
            lock (_casesCollection)
            {
                if (!_casesCollection.ContainsKey(id))
                {
                    _casesCollection.Add(id, new Cases(casesNode));
                }
                else
                {
                    _casesCollection[id] = new Cases(casesNode);
                }
            }
        }

        public ICases GetCases(string casesIds)
        {
            var cases = new Cases();
            FlattenCases(cases, casesIds);

            return cases;
        }

        private void FlattenCases(Cases cases, string casesIds)
        {
            var ids = casesIds.Split(',');
            // Ids are trimmed, and unregistered ids are skipped silently. If A has cases="B" and B
            // has cases="A", GetCases("A") marks A and expands B. That marks B and skips A, then
            // adds B's cases followed by A's.
            foreach (var id in from s in ids select s.Trim() into id where IsExist(id) && !cases.IsAlreadyAdded(id) select id)
            {
                var tCase = (Cases) _casesCollection[id];

                // The id is marked before its referenced groups are expanded. A later occurrence
                // of the same id, in this list or in a referenced one (a group that references
                // itself, directly or through another group), then adds nothing.
                cases.MarkHasAlreadyAdded(id);

                if (!string.IsNullOrEmpty(tCase.UseCases))
                {
                    FlattenCases(cases, tCase.UseCases);
                }
                // The same Case objects are added by reference, after those of the groups this one
                // references.
                cases.AddRange(tCase);
            }
        }

        public ICasesManager Clone()
        {
            // Hashtable.Clone copies the table but not the Cases it holds. Registering on the copy
            // leaves this table unchanged, while both share the existing groups.
            return new CasesManager { _casesCollection = _casesCollection.Clone() as Hashtable };
        }

        #endregion
    }
}

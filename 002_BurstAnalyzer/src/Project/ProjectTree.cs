/*
 * Root object of a project file, written and read with XmlSerializer. Project items form a nested
 * tree in which a null Items list means a node has no children: RemoveItem turns an emptied child
 * list back into null, and Load does the same bottom-up after reading. Save and Load both pass
 * every assembly type deriving from ProjectTreeItem or HistogramData to the serializer, so derived
 * objects round-trip. After reading, Load fills configuration parts that the file left empty with
 * their defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Xml.Serialization;
using System.Globalization;
using System.Windows.Threading;
using Burst_Analyzer.DataModel;
using Burst_Analyzer.DataModel.Histogram;
using System.Windows;

namespace Burst_Analyzer.Project
{
    [XmlRoot("Project")]
    public class ProjectTree : ProjectTreeVersion
    {
        public const int CurrentVersion = Const.ProjectFileVersion;

        // One serializer for save and load: each one made with extra types builds an assembly that is never unloaded.
        private static XmlSerializer _serializer;

        private static XmlSerializer Serializer
        {
            get
            {
                if (_serializer == null)
                {
                    // Every type assignable to ProjectTreeItem or HistogramData, the base classes
                    // included, is registered, so subclass instances are written with their type marked
                    // and can be read back.
                    List<Type> domTypes = Assembly.GetExecutingAssembly().GetTypes().Where(t => typeof(ProjectTreeItem).IsAssignableFrom(t)).ToList();
                    List<Type> histogramTypes = Assembly.GetExecutingAssembly().GetTypes().Where(t => typeof(HistogramData).IsAssignableFrom(t)).ToList();
                    domTypes.AddRange(histogramTypes);

                    _serializer = new XmlSerializer(typeof(ProjectTree), domTypes.ToArray());
                }
                return _serializer;
            }
        }

        public static class FileVersionCodes
        {
            public const int OriginalFileVersion = 1;
            public const int Version_2 = Const.ProjectFileVersion;
        }

        #region public properties to save

        public string AppVersion { get; set; }
        public string CreationDate { get; set; }
        public string Comment { get; set; }
        public ProjectConfig Config { get; set; }
        public List<ProjectTreeItem> Items { get; set; }
        #endregion

        #region calculated properties

        private List<FilteredDataSet> _filteredDataSets;
        public List<FilteredDataSet> FilteredDataSets
        {
            get { return _filteredDataSets; }
        }

        private List<HistogramData> _histogramDataSets;
        public List<HistogramData> HistogramDataSets
        {
            get { return _histogramDataSets; }
        }
        #endregion

        #region construction

        /// <summary>
        /// XmlSerializer also builds the object through this constructor, so these defaults stay in
        /// place for anything the file does not contain.
        /// </summary>
        public ProjectTree()
        {
            AppVersion = "Burst Analyzer 2.0.134";
            FileVersion = CurrentVersion;
            Comment = string.Empty;
            Config = new ProjectConfig();
            Items = new List<ProjectTreeItem>();
            _filteredDataSets = new List<FilteredDataSet>();
            _histogramDataSets = new List<HistogramData>();
        }
        #endregion
        
        #region public methods

        /// <summary>
        /// Inserts before the first sibling whose sort key is strictly greater, so equal keys keep
        /// arrival order; with siblings at Start 0, 5 and 10, a new Start of 5 lands at index 2 and
        /// 2 is returned, while 12 is appended and -1 is returned.
        /// </summary>
        public int AddItemSorted(ProjectTreeItem treeItem, ProjectTreeItem parent)
        {
            if (treeItem == null)
            {
                throw new ArgumentException("treeItem");
            }

            var index = -1;

            List<ProjectTreeItem> items = null;

            // A null parent means the top level; a missing child list is created on demand.
            if (parent == null)
            {
                if (Items == null)
                {
                    Items = new List<ProjectTreeItem>();
                }
                items = Items;
            }
            else
            {
                if (parent.Items == null)
                {
                    parent.Items = new List<ProjectTreeItem>();
                }
                items = parent.Items;
            }

            for (int idx = 0; idx < items.Count; idx++)
            {
                if (this.sortTag(items[idx]) > this.sortTag(treeItem))
                {
                    index = idx;
                    break;
                }
            }

            if (index >= 0)
            {
                items.Insert(index, treeItem);
            }
            else
            {
                items.Add(treeItem);
            }

            return index;
        }

        public void AddItem(ProjectTreeItem treeItem, ProjectTreeItem parent)
        {
            if (treeItem == null)
            {
                throw new ArgumentException("treeItem");
            }

            if (parent == null)
            {
                if (Items == null)
                {
                    Items = new List<ProjectTreeItem>();
                }
                Items.Add(treeItem);
            }
            else
            {
                if (parent.Items == null)
                {
                    parent.Items = new List<ProjectTreeItem>();
                }
                parent.Items.Add(treeItem);
            }
        }

        /// <summary>
        /// Only leaves can be removed: a node that still has a child list throws.
        /// </summary>
        public void RemoveItem(ProjectTreeItem treeItem, ProjectTreeItem parent)
        {
            if (treeItem == null)
            {
                throw new ArgumentException("treeItem");
            }
            if (treeItem.Items != null)
            {
                throw new ArgumentException("treeItem.Items != null");
            }

            if (parent == null)
            {
                Items.Remove(treeItem);
            }
            else
            {
                parent.Items.Remove(treeItem);
                // An emptied child list becomes null again, so the parent reads as a leaf and can
                // itself be removed.
                if (parent.Items.Count == 0)
                {
                    parent.Items = null;
                }
            }
        }

        /// <summary>
        /// CreationDate is written in the invariant culture, so the text is the same on any locale;
        /// the file is overwritten, true is always returned, and I/O or serialization errors
        /// propagate.
        /// </summary>
        public bool Save(string filename)
        {
            this.CreationDate = DateTime.Now.ToString(CultureInfo.InvariantCulture);
            XmlSerializer serializer = Serializer;
            using (TextWriter writer = new StreamWriter(filename))
            {
                serializer.Serialize(writer, this);
            }
            return true;
        }

        public static ProjectTree Load(string filename)
        {
            FileInfo projectFile = new FileInfo(filename);
            if (!projectFile.Exists)
            {
                throw new FileNotFoundException("Error while loading the project-file!\n", filename);
            }

            XmlSerializer serializer = Serializer;

            ProjectTree newProject = null;

            using (TextReader reader = new StreamReader(filename))
            {
                newProject = (ProjectTree)serializer.Deserialize(reader);
            }

            // Empty lists are refilled with standard entries, so a file saved without any gets the
            // defaults.
            if (newProject.Config.AuxFuncList.Items.Count == 0)
            {
                newProject.Config.AuxFuncList.InitStandard();
            }

            if (newProject.Config.ParamLifetimeCorrections.Items.Count == 0)
            {
                newProject.Config.ParamLifetimeCorrections.InitStandard();
            }

            // default values for new lifetime params
            if (newProject.Config.ParamNoiseCorrection.Crosstalk.Count == 0)
            {
                // Crosstalk gets one zero for each pair of offsets; with 3 offsets that is 3 × 3 =
                // 9 zeros.
                for (int i = 0; i < newProject.Config.ParamNoiseCorrection.Offset.Count * newProject.Config.ParamNoiseCorrection.Offset.Count; i++)
                {
                    newProject.Config.ParamNoiseCorrection.Crosstalk.Add(default(System.Double));
                }
            }

            newProject.CleanUpProjectItems(newProject.Items);

            return newProject;
        }

        public void InitStandard()
        {
            this.Config.ParamBurst.InitStandard();
            this.Config.ParamTimeTraces.InitStandard(); 

            this.Config.ParamNoiseCorrection.InitStandard();
            this.Config.ParamLifetimeCorrections.InitStandard();

            this.Config.BurstProperties.InitBurstStandard();
            this.Config.StepProperties.InitStepStandard();
            this.Config.AuxFuncList.InitStandard();
        }
        #endregion

        #region private methods

        /// <summary>
        /// Recurses into the children before testing the node itself, so whole subtrees are
        /// normalised depth-first and every empty list ends up null.
        /// </summary>
        private void CleanUpProjectItems(List<ProjectTreeItem> items)
        {
            if (items == null)
            {
                return;
            }

            foreach (ProjectTreeItem item in items)
            {
                this.CleanUpProjectItems(item.Items);

                if (item.Items.Count == 0)
                {
                    item.Items = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Ranges sort by Start and every other item sorts as 0, so a new non-range item goes
        /// before ranges with a positive Start and after those that start at 0.
        /// </summary>
        double sortTag(ProjectTreeItem treeItem)
        {
            if (treeItem is ProjectRange)
            {
                return (treeItem as ProjectRange).Start;
            }
            return 0;
        }
    }
}

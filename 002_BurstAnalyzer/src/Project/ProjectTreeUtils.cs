namespace Burst_Analyzer.Project
{
    #region Using directives
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Xml.Serialization;
    #endregion

    /// <summary>
    /// ProjectTreeUtils
    /// </summary>
    static class ProjectTreeUtils
    {
        public static ProjectTreeItemViewModel CreateViewModel(this DataModel.ProjectTreeItem item, ProjectTreeItemViewModel parent)
        {
            ProjectTreeItemViewModel viewModel = null;
            if (item is DataModel.ProjectFile)
            {
                viewModel = new ProjectFileViewModel(item as DataModel.ProjectFile, parent);
            }

            if (item is DataModel.ProjectBurst)
            {
                viewModel = new ProjectBurstViewModel(item as DataModel.ProjectBurst, parent);
            }

            if (item is DataModel.ProjectStep)
            {
                viewModel = new ProjectStepViewModel(item as DataModel.ProjectStep, parent);
            }

            return viewModel;
        }

        public static void ExportAsTxt(this ProjectTreeViewModel project, string filename)
        {
            using (TextWriter writer = new StreamWriter(filename))
            {
                List<string> textItems = new List<string>(project.TreeItemsCount + 2);
                textItems.Add("Burst Analyzer 2.0.134");
                textItems.Add("Project=" + project.Filename);
                textItems.AddRange(ExportProjectBranch(project.Items));

                foreach (string text in textItems)
                {
                    writer.WriteLine(text);
                }
            }
        }

        private static IEnumerable<string> ExportProjectBranch(IList<ProjectTreeItemViewModel> items)
        {
            List<string> list = new List<string>();
            foreach (ProjectTreeItemViewModel subitem in items)
            {
                list.Add(ExportProjectItem(subitem));
                if (subitem.Items != null)
                {
                    list.AddRange(ExportProjectBranch(subitem.Items));
                }
            }

            return list;
        }

        private static string ExportProjectItem(ProjectTreeItemViewModel item)
        {
            if (item is ProjectFileViewModel)
            {
                return ExportProjectItem(item as ProjectFileViewModel);
            }
            else if (item is ProjectBurstViewModel)
            {
                return ExportProjectItem(item as ProjectBurstViewModel);
            }
            else if (item is ProjectStepViewModel)
            {
                return ExportProjectItem(item as ProjectStepViewModel);
            }
            else
            {
                return string.Empty;
            }
        }

        private static string ExportProjectItem(ProjectFileViewModel item)
        {
            return item.FileName;
        }

        private static string ExportProjectItem(ProjectBurstViewModel item)
        {
            string text = string.Empty;
            text = text + item.Name + "\t";
            text = text + item.Start.ToString(CultureInfo.InvariantCulture) + "\t";
            text = text + item.Width.ToString(CultureInfo.InvariantCulture) + "\t";

            foreach (ProjectPropertyViewModel prop in item.PropItems.Values)
            {
                text = text + prop.Group + "_" + prop.Name + prop.Channel + "=" +
                    prop.Value.ToString(CultureInfo.InvariantCulture) + "\t";
            }

            return text;
        }

        private static string ExportProjectItem(ProjectStepViewModel item)
        {
            string text = string.Empty;
            text = text + item.Name + "\t";
            text = text + item.Start.ToString(CultureInfo.InvariantCulture) + "\t";
            text = text + item.Width.ToString(CultureInfo.InvariantCulture) + "\t";

            foreach (ProjectPropertyViewModel prop in item.PropItems.Values)
            {
                text = text + prop.Group + "_" + prop.Name + prop.Channel + "=" +
                    prop.Value.ToString(CultureInfo.InvariantCulture) + "\t";
            }

            return text;
        }

        public static int GetProjectFileVersion(string filename)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Burst_Analyzer.Project.ProjectTreeVersion));
                ProjectTreeVersion data = null;

                using (TextReader reader = new StreamReader(filename))
                {
                    data = (ProjectTreeVersion)serializer.Deserialize(reader);
                }

                return data.FileVersion;
            }
            catch (System.Exception)
            {
                return -1;
            }
        }
    }
}

namespace Burst_Analyzer.DataModel.V1
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;
    using System.Windows;
    using System.Windows.Media;
    using Burst_Analyzer.Configuration;
    #endregion

    /// <summary>
    /// Data model for project files.
    /// </summary>
    /// <remarks>
    /// Must be kept up-to-date for backward capability.
    /// </remarks>
    [XmlRoot("Project")]
    [Serializable()]
    public class ProjectTree
    {
        public ProjectTree()
        {
            this.Comment = string.Empty;
            this.Files = new List<ProjectFile>();
            this.Config = new ProjectConfig();
            this.FileVersion = 1;
        }

        public string FileName { get; set; }

        public string Comment { get; set; }
        
        public int FileVersion { get; set; }

        public List<ProjectFile> Files { get; set; }

        public ProjectConfig Config { get; set; }

        #region Methods
        /// <summary>
        /// Load Project
        /// </summary>
        public static ProjectTree Load(string filename)
        {
            var finfo = new FileInfo(filename);
            if (!finfo.Exists)
            {
                throw new FileNotFoundException("Error while loading the project-file!\n", filename);
            }

            XmlSerializer reader = new XmlSerializer(typeof(ProjectTree));
            ProjectTree data = null;

            using (TextReader xml = new StreamReader(filename))
            {
                data = (ProjectTree)reader.Deserialize(xml);
                data.CheckTraceColors();
            }

            if (data.Config.AuxFuncList.Items.Count == 0)
            {
                data.Config.AuxFuncList.InitStandard();
            }
            if (data.Config.ParamLifetimeCorrections.Items.Count == 0)
            {
                data.Config.ParamLifetimeCorrections.InitStandard();
            }

            if (data.Config.ParamNoiseCorrection.Crosstalk.Count == 0)
            {
                int n = data.Config.ParamNoiseCorrection.Offset.Count;
                for (int i = 0; i < n*n; i++)
                {
                    data.Config.ParamNoiseCorrection.Crosstalk.Add(0);
                }
            }

            return data;
        }

        /// <summary>
        /// Ensure that TimeTrace colors are set properly
        /// </summary>
        private void CheckTraceColors()
        {
            {
                TimeTraceDef traceDef;
                for (int i = 0; i < this.Config.ParamTimeTraces.TimeTraceList.Count; i++)
                {
                    traceDef = this.Config.ParamTimeTraces.TimeTraceList[i];
                    // Check, if the color is valid
                    if (traceDef.TraceColor.ToString() == "#00000000")
                    {
                        switch (i)
                        {
                            case 0:
                                traceDef.TraceColor = new Color() { A = 255, R = 0, G = 0, B = 255 };
                                break;

                            case 1:
                                traceDef.TraceColor = new Color() { A = 255, R = 0, G = 127, B = 0 };
                                break;

                            case 2:
                                traceDef.TraceColor = new Color() { A = 255, R = 255, G = 127, B = 0 };
                                break;

                            case 3:
                                traceDef.TraceColor = new Color() { A = 255, R = 255, G = 0, B = 0 };
                                break;

                            default:
                                traceDef.TraceColor = new Color() { A = 255, R = 64, G = 64, B = 64 };
                                break;
                        }
                    }
                }
            }
        }
        #endregion Methods
    }
}

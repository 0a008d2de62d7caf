/*
 * Runs the main window's commands: saving, opening and clearing projects, text exports, parameter
 * dialogs, creating and deleting bursts and steps, and recomputing the properties stored on each
 * burst or step range. Property recalculation starts in UpdateProjectRangeProperties or in the
 * background worker bw_RefreshAllPI, which pick the property group definitions for the range's
 * kind and hand each enabled group to CalcGroupItemData. CalcGroupItemData writes its results into
 * the range view model. Most burst and step commands act on the shared _currentFile and return
 * early when it is null. Long operations set a wait cursor and clear it again in a finally block,
 * so the cursor is reset even when an exception escapes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Burst_Analyzer.Configuration;
using Burst_Analyzer.CurveFit;
using Burst_Analyzer.DataFileHandling;
using Burst_Analyzer.Dialogs;
using Burst_Analyzer.Project;
using Burst_Analyzer.ProgressBar;
using Burst_Analyzer.Utilities;
using Microsoft.Win32;
using Application = System.Windows.Forms.Application;


namespace Burst_Analyzer
{
	public partial class WindowMain
	{

		/// <summary>
		/// Computes one property group for the range given by start_ms and width_ms and stores each
		/// value on itemVM under the group name (propSet as text), a value name and a trace index.
		/// </summary>
		private void CalcGroupItemData(double start_ms, double width_ms, EnumPropSet propSet, ProjectRangeViewModel itemVM)
		{
			double[] meanY;
			double[] peakOrStdY;
			int i;
			double[] lifetimes_ns;
			var propItems = new List<ProjectPropertyViewModel>();
			UserFunc userFunc;
			string[] intensityParams;
			string funcName;
			string[] fitParamNames;
			double[] fitParamValues;
			switch (propSet)
			{
				case EnumPropSet.Intensity:
					// Both arrays get one slot per time trace and are filled by reference. The
					// index i is also used on TimeTraceList, so that list must have at least as
					// many entries as there are time traces.
					meanY = new double[photonHandling.TimeTracesCount];
					peakOrStdY = new double[photonHandling.TimeTracesCount];
					GetProjectProperty_Intensity(start_ms, width_ms, ref meanY, ref peakOrStdY);
					// Traces with an empty router list are skipped, so only traces fed by at least
					// one router channel get Mean and Peak entries.
					for (i = 0; i < meanY.Length; i++)
						if (project.Config.ParamTimeTraces.TimeTraceList[i].RouterList.Count > 0)
							itemVM.SetPropItem(propSet.ToString(), "Mean", i, meanY[i], true);

					for (i = 0; i < peakOrStdY.Length; i++)
						if (project.Config.ParamTimeTraces.TimeTraceList[i].RouterList.Count > 0)
							itemVM.SetPropItem(propSet.ToString(), "Peak", i, peakOrStdY[i], false);
					break;



				case EnumPropSet.AuxFunc:
					// One UserFunc instance is reconfigured by SetFunction for each auxiliary
					// function. A function whose definition sets HasError is skipped without any
					// message.
					userFunc = new UserFunc();
					foreach (var item in project.Config.AuxFuncList.Items)
					{
						// Reset to null for each function so that ExtractIntensityParams starts
						// without the parameter names of the previous function.
						intensityParams = null;
						ExtractIntensityParams(item.FunctionString, ref intensityParams);
						userFunc.SetFunction(item.Name, item.FunctionString, intensityParams);
						if (userFunc.HasError) continue;
						meanY = new double[1];
						peakOrStdY = new double[1];
						GetProjectProperty_AuxFuncs(start_ms, width_ms, userFunc, project.Config.AuxFuncCalcWeighted, ref meanY, ref peakOrStdY);
						// Every auxiliary function writes its Mean and StDev with trace index 0
						// under the same group name.
						itemVM.SetPropItem(propSet.ToString(), "Mean", 0, meanY[0], true);
						itemVM.SetPropItem(propSet.ToString(), "StDev", 0, peakOrStdY[0], true);

					}
					break;



				case EnumPropSet.LifeTime:
					lifetimes_ns = null;

					// Returns one lifetime per time trace through lifetimes_ns.
					GetProjectProperty_Lifetime(start_ms, width_ms, ref lifetimes_ns);
					for (i = 0; i < lifetimes_ns.Length; i++)
					{
						if (project.Config.ParamTimeTraces.TimeTraceList[i].RouterList.Count > 0)
						{
							// The per-trace offset is subtracted before storing. For example, a
							// fitted 3.2 ns with an Offset_ns of 0.4 is stored as 2.8 ns.
							// ParamLifetimeCorrections.Items is indexed by the same i, so it needs
							// one entry per trace.
							itemVM.SetPropItem(propSet.ToString(), "tau", i, lifetimes_ns[i] - project.Config.ParamLifetimeCorrections.Items[i].Offset_ns, true);
						}
					}
					break;



				case EnumPropSet.ACF:
					fitParamNames = null;
					fitParamValues = null;

					GetProjectProperty_ACF(start_ms, width_ms, ref fitParamNames, ref fitParamValues, out funcName);

					// fitParamNames stays null when no fit result comes back, and then no ACF
					// entries are added. Otherwise the fit function name is written first with a
					// NaN value, followed by one entry per fit parameter.
					if (fitParamNames != null)
					{
						itemVM.SetPropItem(propSet.ToString(), funcName, 0, double.NaN, false);
						for (i = 0; i < fitParamNames.Length; i++)
						{
							itemVM.SetPropItem(propSet.ToString(), fitParamNames[i], 0, fitParamValues[i], true);
						}
					}
					break;



				case EnumPropSet.CCF:
					fitParamNames = null;
					fitParamValues = null;

					GetProjectProperty_CCF(start_ms, width_ms, ref fitParamNames, ref fitParamValues, out funcName);

					// Same pattern as the ACF case: the function name entry comes first with NaN,
					// then the parameters, and nothing is added when no names were returned.
					if (fitParamNames != null)
					{
						itemVM.SetPropItem(propSet.ToString(), funcName, 0, double.NaN, false);
						for (i = 0; i < fitParamNames.Length; i++)
						{
							itemVM.SetPropItem(propSet.ToString(), fitParamNames[i], 0, fitParamValues[i], true);
						}
					}
					break;

			}

		}

		/// <summary>
		/// Recomputes the properties of pi when it is a burst or step range and, if recursive, of
		/// every descendant. Each recursive call has its own try, so an error in one child is
		/// reported for that child and its siblings are still processed.
		/// </summary>
		private void UpdateProjectRangeProperties(ProjectTreeItemViewModel pi, bool recursive)
		{
			try
			{
				Cursor = Cursors.Wait;

				// DoEvents lets the wait cursor show before the calculation blocks the UI thread.
				Application.DoEvents();

				BindingList<ProjectPropertyGroupDef> groupDefs = null;
				if (pi is ProjectRangeViewModel)
				{
					if (pi is ProjectBurstViewModel)
					{
						// Bursts use the burst property groups. Any other range, meaning a step,
						// uses the step property groups.
						groupDefs = project.Config.BurstProperties.GroupDef;
					}
					else
						groupDefs = project.Config.StepProperties.GroupDef;


					var start_ms = ((ProjectRangeViewModel)pi).Start;
					var width_ms = ((ProjectRangeViewModel)pi).Width;
					((ProjectRangeViewModel)pi).ClearPropItems();

					if (groupDefs != null)
					{
						foreach (var item in groupDefs)
						{
							if (item.Calc)
								CalcGroupItemData(start_ms, width_ms, item.PropSet, (ProjectRangeViewModel)pi);
						}
						((ProjectRangeViewModel)pi).NotifyChangedPropItems();
					}
				}

				// Non-range nodes such as file nodes produce no values of their own but are still
				// descended when recursive is true.
				if (!recursive) return;
				if (pi.Items == null) return;
				foreach (var item in pi.Items)
				{
					UpdateProjectRangeProperties(item, true);
				}
			}
			catch (Exception e)
			{
				MessageBox.Show("Error occured during calculation of " + pi.Name + " properties!\n" + e.Message, "Burst Analyzer", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			finally
			{
				ClearValue(CursorProperty);
			}
		}




		private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Delegates to the project's own save command, which decides the file and format.
			project.SaveCommand.Execute(null);
		}

		private void Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// The command stays disabled until a project exists.
			if (project == null) { e.CanExecute = false; return; }
			e.CanExecute = project.SaveCommand.CanExecute(null);
		}




		private void SaveAs_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Starts in the remembered project folder if it still exists, and otherwise in the
			// user's documents folder.
			var dlg = new SaveFileDialog
			          	{
			          		Title = "Save Project File",
			          		InitialDirectory =
			          			Directory.Exists(config.PathProjects)
			          				? config.PathProjects
			          				: Environment.GetFolderPath(Environment.SpecialFolder.Personal),
			          		Filter = "Project-Files (*.bapx)|*.bapx|All Files (*.*)|*.*"
			          	};

			// Show save file dialog box
			var result = dlg.ShowDialog();

			// Process save file dialog box results
			if (!result.GetValueOrDefault() || !result.HasValue) return;
			// Save project file
			project.Filename = dlg.FileName;
			// The chosen name becomes the project filename before saving, so later plain Save
			// calls write to the same file.
			project.SaveCommand.Execute(null);
		}

		private void Open_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var dlg = new OpenFileDialog
			          	{
			          		Title = "Open Project File",
			          		InitialDirectory =
			          			Directory.Exists(config.PathProjects)
			          				? config.PathProjects
			          				: Environment.GetFolderPath(Environment.SpecialFolder.Personal),
			          		Filter = "Project-Files (*.bapx)|*.bapx|All Files (*.*)|*.*"
			          	};

			// Dialog, load and binding errors are all reported in one message box instead of
			// propagating.
			try
			{
				// Show open file dialog box
				var result = dlg.ShowDialog();

				// Process open file dialog box results
				if (!result.GetValueOrDefault() || !result.HasValue) return;
				// Open project file
				cam.Clear();
				// The folder is remembered before Load runs, so it is updated even if loading then
				// fails.
				config.PathProjects = Path.GetDirectoryName(dlg.FileName);
				project.Load(dlg.FileName);
				// Rebinds the window to the newly loaded project data.
				SetProjectBindings();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Burst Analyzer", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void New_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Clears the chart selection and the project, then rebinds the window to the now-empty
			// project.
			cam.Clear();
			project.Clear();
			SetProjectBindings();
		}




		private void RemovePI_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Charts are locked before removal. The main chart is redrawn only when no item is
			// selected afterwards.
			specialChartsLocked = true;
			project.RemovePiCommand.Execute(project.SelectedItem);
			if (project.SelectedItem == null)
				UpdateChartMain();
		}

		private void RemovePI_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
		{
			if (project == null) { e.CanExecute = false; return; }
			e.CanExecute = project.RemovePiCommand.CanExecute(null);
		}




		private void DataFileInfo_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Shows information about the loaded data file in a modal dialog centred on the main
			// window.
			var wdfi = new WindowDatafileInfo(spcDataFile) { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
			wdfi.ShowDialog();
		}

		private void DataFileInfo_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
		{
			if (project == null) { e.CanExecute = false; return; }
			// Enabled only while the selected tree item is a file node.
			e.CanExecute = !(project.SelectedItem as ProjectFileViewModel == null);
		}

		private void ExportProjectAsTxt_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The default folder and name come from the project file, so "run1.bapx" is suggested
			// as "run1.txt". With no project filename, both defaults are left null.
			var dlg = new SaveFileDialog
			          	{
			          		Title = "Export Project File As Text-File",
			          		InitialDirectory = project.Filename != string.Empty ? Path.GetDirectoryName(project.Filename) : null,
			          		Filter = "Ascii-Files (*.txt)|*.txt|All Files (*.*)|*.*",
			          		FileName =
			          			project.Filename != string.Empty
			          				? Path.ChangeExtension(Path.GetFileNameWithoutExtension(project.Filename), ".txt")
			          				: null
			          	};
			var result = dlg.ShowDialog();

			if (!result.GetValueOrDefault() || !result.HasValue) return;
			ProjectTreeUtils.ExportAsTxt(project, dlg.FileName);
		}

		private void ExportProjectAsTxt_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (project == null) { e.CanExecute = false; return; }
			// Export is offered only when the project tree has at least one item.
			e.CanExecute = project.TreeItemsCount > 0;
		}

		private void ExportMicrotimeHistAsTxt_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var dlg = new SaveFileDialog
			          	{
			          		Title = "Export Microtime-Histogram As Text-File",
			          		InitialDirectory = project.Filename != string.Empty ? Path.GetDirectoryName(project.Filename) : null,
			          		Filter = "Ascii-Files (*.txt)|*.txt|All Files (*.*)|*.*",
			          		FileName =
			          			project.Filename != string.Empty
			          				? Path.ChangeExtension(Path.GetFileNameWithoutExtension(project.Filename), ".txt")
			          				: null
			          	};
			
			var result = dlg.ShowDialog();

			if (!result.GetValueOrDefault() || !result.HasValue) return;
			// The export itself is done by photonHandling, which writes the microtime histogram to
			// the chosen file.
			photonHandling.ExportMicrotimeHist(dlg.FileName);
		}

		private void lbLifetime_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (photonHandling == null) return;
			if (photonHandling.Lifetimes.Items == null) return;
			var lb = (System.Windows.Controls.ListBox)sender;
			object item = lb.SelectedItem;
			var idx = -1;
			// Looks up the selected object in the lifetime list by Equals. If several entries
			// match, the last one wins.
			for (int i = 0; i < photonHandling.Lifetimes.Items.Count; i++)
			{
				if (photonHandling.Lifetimes.Items[i].Equals(item))
				{
					idx = i;
				}
			}

			// When nothing matches, the popup keeps its previous DataContext.
			if (idx >= 0)
				popupLifetime.DataContext = photonHandling.Lifetimes.Items[idx];
		}


		private void eLifetime_Expanded(object sender, RoutedEventArgs e)
		{
			// Marking the routed event handled stops it from bubbling up to enclosing elements.
			e.Handled = true;
		}




		private void CurrentFileIsNotNull_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !(_currentFile == null);
		}

		private void EscapeKey_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
		{
			// Escape is enabled only in the modes that EscapeKey_Executed acts on, meaning every
			// mode except Standard and StdZoom.
			e.CanExecute = !(cursorHandling.CursorMode == CursorHandling.CursorModes.Standard) &&
				!(cursorHandling.CursorMode == CursorHandling.CursorModes.StdZoom);
		}



		private void AutoAddBursts_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (_currentFile == null) return;
			var min = project.Config.ParamBurst.MinLevel;
			var flank = project.Config.ParamBurst.FlankLevel;

			// Counts enabled levels above zero. If either the threshold or the flank list has
			// none, the user is warned before searching.
			var minCount = (from item in min.Items where item.Level > 0 && item.Enabled select item.Level).Count();
			var flankCount = (from item in flank.Items where item.Level > 0 && item.Enabled select item.Level).Count();
			if (minCount == 0 || flankCount == 0)
			{
				var result = MessageBox.Show(
					"Flank and/or threshold levels are set to zero.\nPlease adjust Burst Finder Settings and\nactivate flank and threshold levels\n\n Do you want to continue?",
					"Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);
				// The dialog is Yes/No, so only No stops the command. Every other result lets the
				// burst search continue.
				switch (result)
				{
					case MessageBoxResult.None:
					case MessageBoxResult.OK:
					case MessageBoxResult.Cancel:
					case MessageBoxResult.Yes:
						break;
					case MessageBoxResult.No:
						return;
				}
			}

			try
			{
				Cursor = Cursors.Wait;
				FindBursts();
			}
			finally
			{
				ClearValue(CursorProperty);
			}
		}

		private void DlgParamBursts_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The dialog edits the passed configuration object directly. Nothing is re-read after
			// it closes.
			var win = new WindowParamBurstFinder(project.Config.ParamBurst);
			win.Owner = this;
			win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			win.ShowDialog();
		}

		private void DlgParamNoiseCorrection_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var win = new WindowParamNoiseCorrection(project.Config.ParamNoiseCorrection);
			win.Owner = this;
			win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			win.ShowDialog();
			// The main chart is redrawn because the noise settings change what is plotted.
			UpdateChartMain();
		}

		private void DlgParamCrosstalkCorrection_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var win = new WindowParamCrosstalkCorrection(project.Config.ParamNoiseCorrection);
			win.Owner = this;
			win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			win.ShowDialog();
			UpdateChartMain();
		}

		private void DlgTimeTraceDef_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			WindowTimeTraceDef win = null;
			// Router channels and the microtime bin size are passed only when a data file with
			// index files is loaded. Otherwise the dialog gets null and 0.
			if ((spcDataFile != null) && spcDataFile.indexFiles.Count > 0)
				win = new WindowTimeTraceDef(project.Config.ParamTimeTraces, spcDataFile.listRouterChannel,
				                             photonHandling.MicrotimeBinSize_ns);
			if (win == null) win = new WindowTimeTraceDef(project.Config.ParamTimeTraces, null, 0);
			win.Owner = this;
			win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			win.ShowDialog();
			UpdateChartMain();
		}



		private void AddBurstsFixedLengths_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (_currentFile == null) return;
			try
			{
				Cursor = Cursors.Wait;
				// All bursts are removed first, then new bursts are laid end to end starting at 0
				// ms.
				DeleteAllBursts_Executed(sender, e);
				var pos = 0.0;
				var cnt = 0;
				// ReSharper disable CompareOfFloatsByEqualityOperator
				if (project.Config.ParamBurst.EqualizeWidth == 0.0) project.Config.ParamBurst.EqualizeWidth = project.Config.TimeBin_ms;

				// A burst is added only if it ends before the file's last time, and at most
				// MaxCount bursts are added. For example, with width 10, an end of 35 and MaxCount
				// 100, bursts start at 0, 10 and 20, then 30 + 10 = 40 fails the check.
				while (pos + project.Config.ParamBurst.EqualizeWidth < spcDataFile.IdxFileMaxX_ms && cnt < project.Config.ParamBurst.MaxCount)
				{
					project.AddBurst(pos, project.Config.ParamBurst.EqualizeWidth, _currentFile);
					cnt++;
					pos += project.Config.ParamBurst.EqualizeWidth;
				}
			}
			finally
			{
				ClearValue(CursorProperty);
			}
		}

		private void EqualizeBurstLengths_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (_currentFile == null) return;
			try
			{
				Cursor = Cursors.Wait;
				// The current view range is saved and restored around the loop so that resizing
				// bursts does not move the view.
				SaveCurrentRange();
				foreach (var item in _currentFile.Items)
				{
					var burst = item as ProjectBurstViewModel;
					if (burst == null) continue;
					// Each direct child burst keeps its Start and gets the common width. The chart
					// and the burst's own properties are then updated without recursion.
					burst.Width = project.Config.ParamBurst.EqualizeWidth;
					cam.UpdateBurst(burst);
					UpdateProjectRangeProperties(burst, false);
				}
				RestoreCurrentRange();
			}
			finally
			{
				ClearValue(CursorProperty);
			}
		}

		private void AddOneStepPerBurst_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (_currentFile == null) return;
			try
			{
				Cursor = Cursors.Wait;
				// Existing steps are removed first, so repeated runs do not pile up duplicate
				// steps.
				DeleteAllSteps_Executed(sender, e);
				if (_currentFile.Items == null) return;
				foreach (var item in _currentFile.Items)
				{
					var burst = item as ProjectBurstViewModel;
					if (burst != null)
					{
						// Each step copies its burst's start and width, so it covers exactly the
						// same range.
						project.AddStep(burst.Start, burst.Width, burst);
					}
				}
			}
			finally
			{
				ClearValue(CursorProperty);
			}
		}

		private void DeleteAllBursts_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (_currentFile == null) return;
			if (_currentFile.Items == null) return;
			var removeList = new List<ProjectTreeItemViewModel>();
			// Only direct children of the file that are bursts are collected.
			removeList.AddRange(_currentFile.Items.Where(t => t is ProjectBurstViewModel));
			project.RemoveProjectItems(removeList);
		}

		private void DeleteAllSteps_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (_currentFile == null) return;
			if (_currentFile.Items == null) return;
			var removeList = new List<ProjectTreeItemViewModel>();
			// AllItems covers the whole subtree, so steps nested inside bursts are removed too.
			removeList.AddRange(_currentFile.AllItems().Where(t => t is ProjectStepViewModel));
			project.RemoveProjectItems(removeList);
		}

		private void RefreshAllPI_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// The refresh runs on a worker thread while the modal progress window, which is given
			// the worker, blocks the main window until it closes.
			var bw = new BackgroundWorker();
			bw.DoWork += bw_RefreshAllPI;
			bw.WorkerReportsProgress = true;
			bw.WorkerSupportsCancellation = true;
			var pb = new WindowProgressBar(bw) { Owner = this, Title = "Updating properties..." };
			bw.RunWorkerAsync();
			pb.ShowDialog();
		}

		/// <summary>
		/// Recomputes properties for every range under the current file only, stopping early when
		/// cancellation is requested.
		/// </summary>
		private void bw_RefreshAllPI(object sender, DoWorkEventArgs e)
		{
			var bw = sender as BackgroundWorker;
			System.Collections.Generic.IList<ProjectRangeViewModel> bursts = new List<ProjectRangeViewModel>();
			FlattenProjectTree(_currentFile, bursts);
			var counter = 0;
			BindingList<ProjectPropertyGroupDef> groupDefs = null;
			foreach (var burst in bursts)
			{
				if ((bw.CancellationPending))
				{
					e.Cancel = true;
					break;
				}
				if (burst is ProjectBurstViewModel)
				{
					// groupDefs keeps the previous range's value when a range is neither a burst
					// nor a step.
					groupDefs = project.Config.BurstProperties.GroupDef;
				}
				else
					if (burst is ProjectStepViewModel)
					{
						groupDefs = project.Config.StepProperties.GroupDef;
					}
				var start_ms = burst.Start;
				var width_ms = burst.Width;
				burst.ClearPropItems();
				if (groupDefs != null)
				{
					foreach (var pi in groupDefs)
					{
						if (pi.Calc)
							CalcGroupItemData(start_ms, width_ms, pi.PropSet, burst);
					}
					burst.NotifyChangedPropItems();
					counter++;
					// Progress is reported about every 1%. For example, with 2500 ranges the step
					// is 25, giving 1% at counter 25. Lists shorter than 100 use a step of 1.
					var offset = Math.Max(1, bursts.Count / 100);
					if (counter % offset == 0)
						bw.ReportProgress(100 * counter / bursts.Count, String.Format("{0} bursts updated ({1} %).", counter, 100 * counter / bursts.Count));
				}
			}

		}

		/// <summary>
		/// Fills bursts in depth-first order, each parent before its children, adding every range
		/// node met. A null list or root throws.
		/// </summary>
		private void FlattenProjectTree(ProjectTreeItemViewModel root, System.Collections.Generic.IList<ProjectRangeViewModel> bursts)
		{
			if (bursts == null) throw new ArgumentNullException();
			if (root == null) throw new ArgumentNullException();
			if (root is ProjectRangeViewModel)
				bursts.Add((ProjectRangeViewModel)root);
			if (root.Items == null) return;
			foreach (var item in root.Items)
			{
				FlattenProjectTree(item, bursts);
			}
		}



		private void EscapeKey_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Escape drops the current selection. Drawing and resizing modes fall back to
			// Standard, and zooming falls back to StdZoom.
			switch (cursorHandling.CursorMode)
			{
				case CursorHandling.CursorModes.Burst:
				case CursorHandling.CursorModes.Step:
				case CursorHandling.CursorModes.Resizing:
					cam.RemoveSelection();
					cursorHandling.CursorMode = CursorHandling.CursorModes.Standard;
					break;
				case CursorHandling.CursorModes.Zooming:
					cam.RemoveSelection();
					cursorHandling.CursorMode = CursorHandling.CursorModes.StdZoom;
					break;
			}
		}

		private void ExportBursts_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (_currentFile == null) return;
			try
			{
				Cursor = Cursors.Wait;
				SaveCurrentRange();
				var pu = new ProjectItemUtilities(project.Config.TimeBin_us, project.Config.ParamTimeTraces, project.Config.ParamNoiseCorrection, project.Config.ParamLifetimeCorrections);
				var pb = new WindowProgressBar(pu) { Title = "Export Bursts", Owner = this };
				pb.Start();
				var timetraceRanges = new List<TimetraceRange>();
				// Either collects bursts from every file node in the project, searching each whole
				// subtree, or only the direct child bursts of the current file.
				if (config.ExportAllBursts)
				{
					foreach (var file in project.Items)
					{
						var fileVM = file as ProjectFileViewModel;
						if (fileVM != null)
						foreach (var burst in file.AllItems())
						{
							var brVM = burst as ProjectBurstViewModel;
							if (brVM != null)
							{
								timetraceRanges.Add(new TimetraceRange { Start_ms = brVM.Start, Width_ms = brVM.Width, Filename = fileVM.FileName });
							}
						}
					}

				}
				else
				{
					foreach (var burst in _currentFile.Items)
					{
						var brVM = burst as ProjectBurstViewModel;
						if (brVM != null)
						{
							timetraceRanges.Add(new TimetraceRange { Start_ms = brVM.Start, Width_ms = brVM.Width, Filename = _currentFile.FileName });
						}
					}
				}

				// Each range carries its own file name, so the exporter can handle ranges from
				// several files in one call.
				pu.ExportBurstsAsTxt(timetraceRanges, config.ExportAsBinStream, config.ExportAsPhotonStream);
			}
			finally
			{
				ClearValue(CursorProperty);
			}
		}

		private void ExportBursts_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = !(_currentFile == null);
		}



		private void FindBursts()
		{
			var burstFinder = new Utilities.FindBursts(photonHandling, spcDataFile, project.Config.ParamBurst, project.Config.ParamTimeTraces, project.Config.ParamNoiseCorrection);
			var pb = new WindowProgressBar(burstFinder) { Title = "Burst Finder" };

			pb.Owner = this;
			// The search over the current time window is started before the modal progress window
			// opens. That window is given the finder and stays up until it closes.
			burstFinder.Execute(startTime_ms, stopTime_ms);
			pb.ShowDialog();

			// Existing bursts are replaced only when the finder produced a burst list.
			if (burstFinder.Bursts != null)
			{
				pb = new WindowProgressBar(burstFinder) { Title = "Burst Finder", Owner = this };
				// The second window is shown without blocking and has its cancel button hidden.
				// Its status and bar are updated by hand, with DoEvents repainting it while the
				// loop runs on the UI thread.
				pb.buttonCancel.Visibility = Visibility.Hidden;
				pb.tbStatus.Text = "Removing existing Bursts...";
				pb.Show();
				DeleteAllBursts_Executed(this, null);
				specialChartsLocked = true;
				for (var i = 0; i < burstFinder.Bursts.Count; i++)
				{
					pb.tbStatus.Text = "Adding Burst " + i + " of " + burstFinder.Bursts.Count;
					// Integer percentage; for example, burst 50 of 200 gives 25.
					pb.progressBar1.Value = i * 100 / burstFinder.Bursts.Count;
					Application.DoEvents();
					project.AddBurst(burstFinder.Bursts[i].Start_ms, burstFinder.Bursts[i].Width_ms, _currentFile);

				}
				pb.tbStatus.Text = "Done";
				pb.progressBar1.Value = 100;
				Application.DoEvents();
				pb.Close();
				UpdateChartMain();
			}
		}
	}
}

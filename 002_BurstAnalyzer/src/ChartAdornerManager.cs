/*
 * Draws bursts, steps and a time selection as shaded vertical bands on every registered chart and
 * keeps those bands in step with their view models. Charts are first registered with AddChart.
 * AddBurst, AddStep or Rebuild then create one VerticalRange per registered chart for each item
 * and store them in a per-kind dictionary keyed by the view model. The Update, Remove and
 * highlight methods find an item's bands through those dictionaries. The colour fields are shared
 * by the creation and highlight code, so changing them affects bands created or restyled after the
 * change.
 */
using System.Collections.Generic;
using Burst_Analyzer.Project;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using System.Windows.Media;

namespace Burst_Analyzer
{
    class ChartAdornerManager
    {
        /// <summary>
        /// Charts that receive new bands; only charts present at the time an item or selection is
        /// added get a band for it.
        /// </summary>
        List<Plotter> plotterList;
        /// <summary>
        /// Maps each burst to the bands drawn for it, one per chart registered when it was added.
        /// </summary>
        Dictionary<ProjectRangeViewModel, UIProjectItem> burstList;
        Dictionary<ProjectRangeViewModel, UIProjectItem> stepList;

        UIProjectItem selectionAdorner;
        /// <summary>
        /// The burst or step currently drawn with the active colours, or null; at most one item is
        /// highlighted at a time.
        /// </summary>
        object highlightedPi;

        /// <summary>
        /// ARGB colours: the fills are mostly transparent so the trace stays visible, and the
        /// active fills use alpha 0x20, twice the inactive 0x10.
        /// </summary>
        public Color ColorBurstFillInactive = Color.FromArgb(0x10, 0xf0, 0xf0, 0x00);
        public Color ColorBurstBorderInactive = Color.FromArgb(0xff, 0xf0, 0xf0, 0x00);
        public Color ColorBurstFillActive = Color.FromArgb(0x20, 0xf0, 0xf0, 0x00);
        public Color ColorBurstBorderActive = Color.FromArgb(0xff, 0xff, 0x60, 0x00);
        public Color ColorStepFillInactive = Color.FromArgb(0x10, 0xA0, 0xA0, 0x00);
        public Color ColorStepBorderInactive = Color.FromArgb(0xff, 0xA0, 0xA0, 0x00);
        public Color ColorStepFillActive = Color.FromArgb(0x20, 0xA0, 0xA0, 0x00);
        public Color ColorStepBorderActive = Color.FromArgb(0xff, 0xff, 0x60, 0x00);
        public Color ColorSelectionFill = Color.FromArgb(0x60, 0xDF, 0xE9, 0xF5);
        public Color ColorSelectionBorder = Color.FromArgb(0xff, 0xB9, 0xC9, 0xDA);

        public ChartAdornerManager()
        {
            plotterList = new List<Plotter>();
            burstList = new Dictionary<ProjectRangeViewModel, UIProjectItem>();
            stepList = new Dictionary<ProjectRangeViewModel, UIProjectItem>();
        }

        /// <summary>
        /// Takes every burst and step band off its chart and empties both maps; the selection band
        /// and the chart list are left as they are.
        /// </summary>
        public void Clear()
        {
            foreach(ProjectRangeViewModel r in burstList.Keys)
            {
                foreach (VerticalRange v in burstList[r].charts)
                {
                    v.Remove();
                }
            }
            burstList.Clear();

            foreach (ProjectRangeViewModel r in stepList.Keys)
            {
                foreach (VerticalRange v in stepList[r].charts)
                {
                    v.Remove();
                }
            }
            stepList.Clear();
        }

        /// <summary>
        /// Null is ignored; the chart only gets bands for items added from now on, or after the
        /// next Rebuild.
        /// </summary>
        public void AddChart(Plotter plotter)
        {
            if (plotter == null)
                return;

            plotterList.Add(plotter);
        }

        public void RemoveChart(Plotter plotter)
        {
            if (plotter == null)
                return;

            plotterList.Remove(plotter);
        }

        public bool ContainsChart(Plotter plotter)
        {
            return plotterList.Contains(plotter);
        }

        /// <summary>
        /// Each burst may be added once, because Dictionary.Add throws for a key that is already
        /// present; with no charts registered it is stored with an empty band list.
        /// </summary>
        public void AddBurst(ProjectBurstViewModel burst)
        {
            if (burst == null)
                return;

            UIProjectItem pi = new UIProjectItem();
            pi.charts = new List<VerticalRange>();
            foreach (Plotter plotter in plotterList)
            {
                // The band starts with zero width at burst.Start, and the width is added after the
                // band is attached to the chart, e.g. Start 100 and Width 20 give a band from 100
                // to 120.
                VerticalRange adorner = CreateRangeAdorner(burst);
                adorner.AddToPlotter(plotter);
                adorner.Value2 += burst.Width;
                pi.charts.Add(adorner);
            }

            burstList.Add(burst, pi);
        }

        public void RemoveBurst(ProjectBurstViewModel burst)
        {
            if (burst == null)
                return;
            if (!burstList.ContainsKey(burst))
                return;

            UIProjectItem pi = burstList[burst];
            // A missing entry is only skipped here; the key is still removed below.
            if (pi != null)
            {
                foreach (VerticalRange v in pi.charts)
                {
                    v.Remove();
                }
            }
            burstList.Remove(burst);
        }

        /// <summary>
        /// Moves every band of a known burst to its current Start and Start + Width; unknown bursts
        /// are ignored, so add the burst before updating it.
        /// </summary>
        public void UpdateBurst(ProjectBurstViewModel burst)
        {
            if (burst == null)
                return;
            if (!burstList.ContainsKey(burst))
                return;

            UIProjectItem pi = burstList[burst];
            foreach (VerticalRange v in pi.charts)
            {
                v.Value1 = burst.Start;
                v.Value2 = burst.Start + burst.Width;
            }
        }

        public void AddStep(ProjectStepViewModel step)
        {
            if (step == null)
                return;

            UIProjectItem pi = new UIProjectItem();
            pi.charts = new List<VerticalRange>();
            foreach (Plotter plotter in plotterList)
            {
                VerticalRange adorner = CreateRangeAdorner(step);
                adorner.AddToPlotter(plotter);
                adorner.Value2 += step.Width;
                pi.charts.Add(adorner);
            }
            stepList.Add(step, pi);
        }

        public void RemoveStep(ProjectRangeViewModel step)
        {
            if (step == null)
                return;
            if (!stepList.ContainsKey(step))
                return;

            UIProjectItem pi = stepList[step];
            if (pi != null)
            {
                foreach (VerticalRange v in pi.charts)
                {
                    v.Remove();
                }
            }
            stepList.Remove(step);
        }

        public void UpdateStep(ProjectRangeViewModel step)
        {
            if (step == null)
                return;
            if (!stepList.ContainsKey(step))
                return;

            UIProjectItem pi = stepList[step];
            foreach (VerticalRange v in pi.charts)
            {
                v.Value1 = step.Start;
                v.Value2 = step.Start + step.Width;
            }
        }

        /// <summary>
        /// Does nothing when the same item is already highlighted; otherwise it restores the old
        /// item's inactive colours before it highlights the new one, and passing null only clears
        /// the highlight.
        /// </summary>
        public void UpdateHighlightPi(ProjectTreeItemViewModel pi)
        {
            if (highlightedPi != null && pi != null && pi.Equals(highlightedPi))
                return;
            ResetHighlightPi();

            if (pi != null)
            {
                SetHighlightPi(pi);
            }
        }

        void SetHighlightPi(ProjectTreeItemViewModel pi)
        {
            // The cast yields null for anything that isn't a burst, so each branch only handles
            // its own kind; an item missing from its map returns without becoming highlightedPi.
            ProjectBurstViewModel burst = pi as ProjectBurstViewModel;
            if (burst != null)
            {
                if (!burstList.ContainsKey(burst))
                    return;

                UIProjectItem item = burstList[burst];
                foreach (VerticalRange v in item.charts)
                {
                    v.Fill = new SolidColorBrush(ColorBurstFillActive);
                    v.Stroke = new SolidColorBrush(ColorBurstBorderActive);
                }

                highlightedPi = burst;
            }

            ProjectStepViewModel step = pi as ProjectStepViewModel;
            if (step != null)
            {
                if (!stepList.ContainsKey(step))
                    return;

                UIProjectItem item = stepList[step];
                foreach (VerticalRange v in item.charts)
                {
                    v.Fill = new SolidColorBrush(ColorStepFillActive);
                    v.Stroke = new SolidColorBrush(ColorStepBorderActive);
                }

                highlightedPi = step;
            }
        }

        void ResetHighlightPi()
        {
            // Nothing is highlighted, so there are no colours to restore.
            if (highlightedPi == null)
                return;
            ProjectBurstViewModel burst = highlightedPi as ProjectBurstViewModel;
            if (burst != null)
            {
                if (burstList.ContainsKey(burst))
                {
                    UIProjectItem item = burstList[burst];
                    foreach (VerticalRange v in item.charts)
                    {
                        v.Fill = new SolidColorBrush(ColorBurstFillInactive);
                        v.Stroke = new SolidColorBrush(ColorBurstBorderInactive);
                    }
                }
                // Clearing the field here makes the step cast below yield null, so only one branch
                // runs.
                highlightedPi = null;
            }

            ProjectStepViewModel step = highlightedPi as ProjectStepViewModel;
            if (step != null)
            {
                if (stepList.ContainsKey(step))
                {
                    UIProjectItem item = stepList[step];
                    foreach (VerticalRange v in item.charts)
                    {
                        v.Fill = new SolidColorBrush(ColorStepFillInactive);
                        v.Stroke = new SolidColorBrush(ColorStepBorderInactive);
                    }
                }
                highlightedPi = null;
            }
        }

        /// <summary>
        /// Throws away all burst and step bands and recreates them from the tree below item; item
        /// itself is not drawn, only its descendants.
        /// </summary>
        public void Rebuild(ProjectTreeItemViewModel item)
        {
            Clear();

            if (item == null)
                return;
            if (item.Items == null)
                return;

            AddBranch(item.Items);
        }

        /// <summary>
        /// Walks the tree depth-first, so bands are added in the order of the tree; children of
        /// bursts and steps are visited too.
        /// </summary>
        void AddBranch(IEnumerable<ProjectTreeItemViewModel> items)
        {
            foreach (ProjectTreeItemViewModel item in items)
            {
                if (item is ProjectBurstViewModel)
                    AddBurst(item as ProjectBurstViewModel);
                if (item is ProjectStepViewModel)
                    AddStep(item as ProjectStepViewModel);
                if (item.Items != null)
                    AddBranch(item.Items);
            }
        }

        /// <summary>
        /// Creates one selection band per registered chart, spanning start_ms to stop_ms, and keeps
        /// them in selectionAdorner.
        /// </summary>
        public void AddSelection(double start_ms, double stop_ms)
        {
            selectionAdorner = new UIProjectItem();
            selectionAdorner.charts = new List<VerticalRange>();
            foreach (Plotter plotter in plotterList)
            {
                VerticalRange adorner = CreateSelectionAdorner(start_ms, stop_ms);
                adorner.AddToPlotter(plotter);
                selectionAdorner.charts.Add(adorner);
            }

        }

        /// <summary>
        /// Moves every selection band to the new bounds; AddSelection must have run first so that
        /// selectionAdorner exists.
        /// </summary>
        public void UpdateSelection(double start, double stop)
        {
            foreach (VerticalRange v in selectionAdorner.charts)
            {
                v.Value1 = start;
                v.Value2 = stop;
            }
        }

        /// <summary>
        /// Takes the selection bands off their charts; null means no selection was ever added.
        /// </summary>
        public void RemoveSelection()
        {
            if (selectionAdorner == null)
                return;

            foreach (VerticalRange v in selectionAdorner.charts)
            {
                v.Remove();
            }
        }

        //Creating RangeAdorners, to display on XAxis bursts

        VerticalRange CreateRangeAdorner(ProjectRangeViewModel range)
        {
            // Both edges start at range.Start; the callers widen Value2 after the band is
            // attached.
            VerticalRange adorner = new VerticalRange();
            adorner.Value1 = range.Start;
            adorner.Value2 = range.Start;

            if (range is ProjectBurstViewModel)
            {
                adorner.Fill = new SolidColorBrush(ColorBurstFillInactive);
                adorner.Stroke = new SolidColorBrush(ColorBurstBorderInactive);
            }
            if (range is ProjectStepViewModel)
            {
                adorner.Fill = new SolidColorBrush(ColorStepFillInactive);
                adorner.Stroke = new SolidColorBrush(ColorStepBorderInactive);
            }
            adorner.Opacity = 1.0;

            return adorner;
        }

        VerticalRange CreateSelectionAdorner(double start_ms, double stop_ms)
        {
            VerticalRange adorner = new VerticalRange();
            adorner.Value1 = start_ms;
            adorner.Value2 = stop_ms;

            adorner.Fill = new SolidColorBrush(ColorSelectionFill);
            adorner.Stroke = new SolidColorBrush(ColorSelectionBorder);

            adorner.Opacity = 1.0;

            return adorner;
        }
    }
}

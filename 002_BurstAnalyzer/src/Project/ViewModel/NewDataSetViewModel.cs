/*
 * Backs a dialog for choosing the kind of a new data set: it offers "Bursts" and "Steps", starts
 * at index 0 and maps the selected index to a data set type constant.
 */
namespace Burst_Analyzer.Project.ViewModel
{
  using System.Collections.Generic;

  public class NewDataSetViewModel : WorkspaceViewModel
  {
    #region Properties
    public object DisplayName { get; set; }
    public List<string> DataSetTypes { get; set; }
    public int SelectedIndex { get; set; }
    public int DataSetType
    {
      get
      {
        // Any index other than 1, including -1 for no selection, gives the burst set type.
        switch(this.SelectedIndex)
        {
          case 0:
            return Const.DataSetType_BurstSet;
          case 1: 
            return Const.DataSetType_StepSet;
          default:
            return Const.DataSetType_BurstSet;
            
        }
      }
    }
    #endregion

    public NewDataSetViewModel()
    {
      this.CanClose = false;

      this.DataSetTypes = new List<string>();
      this.DataSetTypes.Add("Bursts");
      this.DataSetTypes.Add("Steps");

      this.SelectedIndex = 0;

      this.DisplayName = "     ";
    }
  }
}

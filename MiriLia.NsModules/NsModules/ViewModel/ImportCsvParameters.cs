/*
 * Holds bindable settings for reading a CSV file of timed measures. Each setter stores its value
 * and raises a change notification under the property's own name, so a bound view refreshes.
 * AssociazioneColonna pairs a column index with a parameter name and derives a one-letter
 * weighting from that name.
 */
using MiriLia.NsUtility;
using System;
using System.Collections.Generic;

namespace MiriLia.NsModules.ViewModel
{
  public class ImportCsvParameters : ViewModelBase
  {
    private string _separator = ",";
    private string _fileName = string.Empty;
    private DateTime _start = DateTime.Now;
    private double _periodo;
    private int _colTimeStamp = -1;
    private int _firstRow;
    private bool _hasHeader;
    public string Separator { get => _separator; set { _separator = value; this.OnPropertyChanged("Separator"); } }
    public string FileName { get => _fileName; set { _fileName = value; this.OnPropertyChanged("FileName"); } }
    public DateTime Start { get => _start; set { _start = value; this.OnPropertyChanged("Start"); } }
    public double Periodo { get => _periodo; set { _periodo = value; this.OnPropertyChanged("Periodo"); } }
    public int ColTimeStamp { get => _colTimeStamp; set { _colTimeStamp = value; this.OnPropertyChanged("ColTimeStamp"); } }
    public int FirstRow { get => _firstRow; set { _firstRow = value; this.OnPropertyChanged("FirstRow"); } }
    public bool HasHeader { get => _hasHeader; set { _hasHeader = value; this.OnPropertyChanged("HasHeader"); } }
    public List<AssociazioneColonna> ColParameters { get; set; } = new List<AssociazioneColonna>();
    /// <summary>
    /// The default format comes from a shared string resource; NewProjectVM falls back to the same
    /// resource when this value is empty.
    /// </summary>
    private string _timestampFormat= ResourceDictionaries.Utility.LoadString("StringFormatTime");
    public string TimestampFormat { get => _timestampFormat; set { _timestampFormat = value; this.OnPropertyChanged("TimestampFormat"); } }
  }

  public class AssociazioneColonna
  {
    public AssociazioneColonna(int index, string parameterName)
    {
      Index = index;
      ParameterName = parameterName;
    }
    public int Index { get; set; }

    public string ParameterName { get; set; }


    /// <summary>
    /// Takes the single character right after the first "(" in ParameterName. For example, "Leq(A)"
    /// gives "A". With no "(" or a null name, the result is "Z".
    /// </summary>
    public string Ponderation
    {
      get
      {
        string ponderation = "Z";
        int index = ParameterName?.IndexOf("(") ?? -1;
        if (index >= 0)
        {
          ponderation = ParameterName.Substring(index + 1, 1);
        }
        return ponderation;
      }
    }
  }

}

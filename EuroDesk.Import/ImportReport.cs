namespace EuroDesk.Import;

/// <summary>
/// Figures of one import run, and the anomalies met on the way (the record's code and what was wrong).
/// </summary>
public class ImportReport
{
    public string Source { get; set; } = string.Empty;
    public int RecordsRead { get; set; }
    public int RecordsImported { get; set; }
    public int RecordsRejected { get; set; }
    public int Duplicates { get; set; }
    public int MissingAuthority { get; set; }
    public int MissingDenomination { get; set; }
    public int MissingDates { get; set; }
    public List<(string Code, string Message)> Anomalies { get; } = new();

    public void AddAnomaly(string code, string message) => Anomalies.Add((code, message));
}

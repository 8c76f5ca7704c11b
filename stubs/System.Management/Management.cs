// A stand-in for WMI (System.Management), a Windows service that other systems lack. It answers
// only the members that CfdWin calls. The instances of a WMI class come from the tab-separated
// file <class>.tsv in the folder named by the environment variable WMI_REPOSITORY: first line the
// property names, then one instance a line, an empty field being a null value. No variable or no
// file: no instances.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
/// <summary>Runs a WQL query: SELECT * FROM class [WHERE property LIKE "pattern"]</summary>
public class ManagementObjectSearcher : IDisposable
{
  private static readonly Regex Wql = new Regex(
    @"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s+LIKE\s+""([^""]*)"")?\s*$", RegexOptions.IgnoreCase);
  private readonly string queryString;

  public ManagementObjectSearcher(string queryString)
  {
    this.queryString = queryString;
  }

  public ManagementObjectCollection Get()
  {
    Match query = Wql.Match(queryString);
    if (!query.Success)
      throw new NotSupportedException("The WMI stand-in does not take this query: " + queryString);

    List<ManagementBaseObject> instances = new List<ManagementBaseObject>();
    string repository = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
    string file = repository == null ? null : Path.Combine(repository, query.Groups[1].Value + ".tsv");
    if (!File.Exists(file))
      return new ManagementObjectCollection(instances);

    // WHERE property LIKE: % any run of characters, _ one character, case-insensitive
    Regex like = !query.Groups[2].Success ? null : new Regex("^" + string.Concat(query.Groups[3].Value.Select(
      c => c == '%' ? ".*" : c == '_' ? "." : Regex.Escape(c.ToString()))) + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    string[] lines = File.ReadAllLines(file);
    string[] names = lines[0].Split('\t');
    foreach (string line in lines.Skip(1)) {
      ManagementBaseObject instance = new ManagementBaseObject(names, line.Split('\t'));
      if (like == null || instance.GetPropertyValue(query.Groups[2].Value) is string value && like.IsMatch(value))
        instances.Add(instance);
    }
    return new ManagementObjectCollection(instances);
  }

  public void Dispose()
  {
  }
}


/// <summary>The instances that a query found</summary>
public class ManagementObjectCollection : IDisposable
{
  private readonly List<ManagementBaseObject> instances;

  internal ManagementObjectCollection(List<ManagementBaseObject> instances)
  {
    this.instances = instances;
  }

  public List<ManagementBaseObject>.Enumerator GetEnumerator()
  {
    return instances.GetEnumerator();
  }

  public void Dispose()
  {
  }
}


/// <summary>One instance of a WMI class: its properties by name</summary>
public class ManagementBaseObject
{
  private readonly Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

  internal ManagementBaseObject(string[] names, string[] values)
  {
    for (int i = 0; i < names.Length; i++)
      properties[names[i]] = i < values.Length && values[i] != "" ? values[i] : null;
  }

  public object GetPropertyValue(string propertyName)
  {
    return properties[propertyName];
  }
}
}

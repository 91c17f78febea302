// The start: stands in for the host desktop application that loads the connector and calls
// CQConnectorInterface. One call a line: the public method's name, then its arguments
// (string, bool, int; null for a null; double quotes keep spaces). Class.Method calls a public
// static method of that public connector class; among overloads with as many parameters, one
// taking only such words is preferred. Prints the result, then the error message and
// the missing-file alert when they are not empty, as the host shows them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using com.adobe.eacp.connectors.cqconnector;

var connector = new CQConnectorInterface();
TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
string line;
while ((line = input.ReadLine()) != null)
{
    var words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToList();
    if (words.Count == 0 || words[0].StartsWith("#")) continue;
    Console.WriteLine("> " + line.Trim());
    string name = words[0];
    object target = connector;
    Type type = typeof(CQConnectorInterface);
    int dot = name.LastIndexOf('.');
    if (dot > 0)
    {
        type = typeof(CQConnectorInterface).Assembly.GetExportedTypes().FirstOrDefault(t => t.Name == name.Substring(0, dot));
        target = null;
        name = name.Substring(dot + 1);
    }
    var method = type?.GetMethods(target == null ? BindingFlags.Public | BindingFlags.Static : BindingFlags.Public | BindingFlags.Instance)
        .OrderBy(m => m.GetParameters().Count(p => !typeof(IConvertible).IsAssignableFrom(p.ParameterType)))
        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == words.Count - 1);
    if (method == null) { Console.WriteLine("no such call: " + words[0] + " with " + (words.Count - 1) + " arguments"); continue; }
    try
    {
        var parameters = method.GetParameters();
        object[] values = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
            values[i] = words[i + 1] == "null" ? null : Convert.ChangeType(words[i + 1], parameters[i].ParameterType);
        object result = method.Invoke(target, values);
        if (method.ReturnType != typeof(void)) Show(result);
    }
    catch (Exception e) { Console.WriteLine("error: " + (e.InnerException ?? e).Message); }
    string error = connector.GetErrorMessage(), missing = connector.GetMissingFileAlert();
    if (!string.IsNullOrEmpty(error)) Console.WriteLine("error message: " + error);
    if (!string.IsNullOrEmpty(missing)) Console.WriteLine("missing files: " + missing);
}

static void Show(object value)
{
    if (value is string || value is not IEnumerable items) { Console.WriteLine(value ?? "null"); return; }
    foreach (object item in items) Console.WriteLine(item ?? "null");
}

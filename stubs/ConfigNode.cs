// A stand-in for the game: its config nodes, read from the game's cfg text (nodes in braces,
// "key = value" lines, "//" comments).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

public class ConfigNode
{
    public string name;
    private readonly List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
    private readonly List<ConfigNode> nodes = new List<ConfigNode>();

    public ConfigNode(string name)
    {
        this.name = name;
    }

    /// <summary>
    /// Reads a cfg file into a node that holds its top-level nodes and values.
    /// </summary>
    public static ConfigNode Load(string path)
    {
        ConfigNode root = new ConfigNode("root");
        Stack<ConfigNode> open = new Stack<ConfigNode>();
        ConfigNode current = root;
        string nodeName = "";
        foreach (string line in File.ReadAllLines(path))
        {
            int comment = line.IndexOf("//");
            foreach (string piece in Regex.Split(comment < 0 ? line : line.Substring(0, comment), "([{}])"))
            {
                string token = piece.Trim();
                int equals = token.IndexOf('=');
                if (token == "{")
                {
                    ConfigNode child = new ConfigNode(nodeName);
                    current.nodes.Add(child);
                    open.Push(current);
                    current = child;
                }
                else if (token == "}")
                {
                    current = open.Pop();
                }
                else if (equals >= 0)
                {
                    current.AddValue(token.Substring(0, equals).Trim(), token.Substring(equals + 1).Trim());
                }
                else if (token.Length > 0)
                {
                    nodeName = token;
                }
            }
        }
        return root;
    }

    public string GetValue(string key)
    {
        return values.Where(v => v.Key == key).Select(v => v.Value).FirstOrDefault();
    }

    public void AddValue(string key, string value)
    {
        values.Add(new KeyValuePair<string, string>(key, value));
    }

    public ConfigNode[] GetNodes(string nodeName)
    {
        return nodes.Where(n => n.name == nodeName).ToArray();
    }
}

/*
 * Static helpers for reading XML from Unity Resources and converting node text. LoadXmlResource
 * turns a TextAsset into an XmlDocument. The XDocument helpers count or fetch elements named
 * prefix plus name, and fetched text is wrapped at WrapTextLength characters. Vector3 values are
 * written and read as three space-separated numbers.
 */
using UnityEngine;
using System.Xml;
using System.Xml.Linq;
using System.Linq;

public class XmlFileManager : MonoBehaviour {
    const int WrapTextLength = 65;  // Change length of text message here
    
    // xml load and access functions ---------------
    
    public static XmlDocument LoadXmlResource(string filename)
    {
        // The path is relative to a Resources folder and has no extension. A missing asset, or one
        // that is not a TextAsset, logs and returns null.
        TextAsset textAsset = Resources.Load (filename) as TextAsset;
        // Error checking code for file not found
        if (textAsset == null )
        {
            Debug.LogError ("ERROR: XmlFileManager:LoadFile file '" + filename + "' not found.");
        return null;
        }
    // Create XmlDocument and load xml data
    XmlDocument xmlDoc = new XmlDocument();
    // LoadXml throws XmlException on malformed text, and it is not caught here.
    xmlDoc.LoadXml (textAsset.text);
    return xmlDoc;
	
    }

    //----------------------------------------------------------------

    public static int GetNodeCount(XDocument xmldoc, string prefix, string nodeName)
    {
	    // get all the elements with name
	    var nodes = xmldoc.Descendants(prefix+nodeName);       
        // The string prefix+nodeName converts to an XName, so a prefix in braces such as "{uri}"
        // selects namespaced elements.
        return nodes.Count();

    }//end GetNodeCount

    //----------------------------------------------------------------

    public static string GetNodeAsString(XDocument xmldoc, string prefix, string nodeName, int nodeIndex = 0)
    {
	    // get all the elements with the name
	    var instruction = xmldoc.Descendants(prefix+nodeName);

	    // ElementAt throws when there are fewer than nodeIndex + 1 matches.
	    return WrapText(instruction.ElementAt(nodeIndex).Value, WrapTextLength);

    }//end GetNodeAsString

    //----------------------------------------------------------------

    public static string WrapText(string sentence, int maxLength = 10)
    {
        string[] words = sentence.Split(' ');
        System.Text.StringBuilder newSentence = new System.Text.StringBuilder();
        string line = string.Empty;

        foreach (string word in words)
        {
            // AppendLine ends every line, the last included, with Environment.NewLine. With
            // maxLength 10, "aaa bbb ccc" gives "aaa bbb " and "ccc " on two lines; a long first
            // word leaves an empty first line.
            if ((line + word).Length > maxLength)
            {
                newSentence.AppendLine(line);
                line = string.Empty;
            }

            line += string.Format("{0} ", word);
        }// end of for each word

        if (line.Length > 0)
            newSentence.AppendLine(line);

        return newSentence.ToString();

    }//end WrapText

    //----------------------------------------------------------------

    public static Vector3 GetVector3FromNode(XElement node)
    {
	    // checks
	    string[] nodeValues = node.Value.Split(' ');
	    // Splitting on single spaces means a double space adds an empty part and fails this check.
	    // float.Parse uses the current culture.
	    if( nodeValues.Length != 3 )
	    {
		    Debug.LogError("GetVector3FromNode failed for " + node.Name + " : " + node.Value);
		    return Vector3.zero;
	    }

	    return new Vector3(float.Parse(nodeValues[0]), float.Parse(nodeValues[1]), float.Parse(nodeValues[2]));

    }//end GetVector3FromNode

    //----------------------------------------------------------------

    public static Vector3 GetVector3FromNode(XmlNode node)
    {
        // checks
        string[] nodeValues = node.InnerText.Split(' ');
        if (nodeValues.Length != 3)
        {
            // Same checks as the XElement overload, but reading InnerText.
            Debug.LogError("GetVector3FromNode failed for " + node.Name + " : " + node.InnerText);
            return Vector3.zero;
        }

        return new Vector3(float.Parse(nodeValues[0]), float.Parse(nodeValues[1]), float.Parse(nodeValues[2]));

    }//end GetVector3FromNode

    //----------------------------------------------------------------

    public static XmlNode GetNodeFromVector3(XmlDocument xmlDoc, string nodeName, Vector3 vector)
    {
	    // vars
	    XmlNode node;

	    // The node is created without a namespace and is not attached to the document; the caller
	    // must append it.
	    node = xmlDoc.CreateNode ("element", nodeName, string.Empty);	// could be "elements" or "attribute"

	    // Writes the format GetVector3FromNode reads, using current-culture float text.
	    node.InnerText = string.Empty + vector.x.ToString() + ' ' + vector.y.ToString() + ' ' + vector.z.ToString();
	    return node;

    }//end GetNodeFromVector3
}

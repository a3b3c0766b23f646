/*
 * Reads one attribute, chosen by an XPath query, from crawlconfig.xml in a given folder, and
 * returns an empty string when the file, the node or the attribute cannot be read.
 */
using System;
using System.Xml;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;

namespace CrawlSetting
{
	public class Utility
	{

       
		public static string GetParameterString(string filepath,
		string strCondition,string strAttribute)
		{
			XmlDocument xmlDoc = new XmlDocument();
			// External entities and DTDs are not fetched during Load.
			xmlDoc.XmlResolver = null;
			XmlNode xmlNode;
			try
			{
				if (!filepath.EndsWith("\\")) filepath += "\\";
				xmlDoc.Load((filepath + "crawlconfig.xml"));
				xmlNode = xmlDoc.SelectSingleNode(strCondition);
				if (xmlNode == null)
				{
					return "";
				}
				return xmlNode.Attributes.GetNamedItem(strAttribute).Value;
			}
			catch (Exception e)
			{
				System.Console.Write(e.Source.ToString());
				return "";
			}
			finally
			{
				xmlDoc = null;
				xmlNode = null;
			}
		}
	}
}

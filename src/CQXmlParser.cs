/*
 * Reads XML from the preference file, from dependency files and from package-manager text, and
 * turns it into static settings or returned lists. Each method builds its own DOM parser with
 * external general and parameter entities switched off. Each method also catches its own
 * exceptions and logs the stack instead of rethrowing. The cache and key readers write into static
 * state on CQConnectorUtil and CQConnectorInterface. parseXML and parseFolderXML turn each node
 * element into a CQFileNode whose dependents are the texts of its child elements, and
 * parseFolderXML also groups those nodes by target.
 */
using System;
using java.io;
using java.net;
using java.util;
using javax.xml.parsers;
using javax.xml.xpath;
using org.w3c.dom;
using org.xml.sax;
namespace com.adobe.eacp.connectors.cqconnector;

public class CQXmlParser : object
{
	/// <summary>
	/// This reads from the config file and assigns values to the URI cache capacity and the single and multi level TTLs
	/// 
	/// </summary>
	public static void GetCacheInitDetails()
	{
		string cqPrefFile = CQConnectorUtil.CQPREFERENCEFILE;
		try
		{
			Document doc = null;
			DocumentBuilderFactory dbFactory = DocumentBuilderFactory.newInstance();
			// These two features stop the parser from loading external general and parameter
			// entities, and the same pair is set before every parse in this class.
			dbFactory.setFeature("http://xml.org/sax/features/external-general-entities", false);
			dbFactory.setFeature("http://xml.org/sax/features/external-parameter-entities", false);
			DocumentBuilder dBuilder = dbFactory.newDocumentBuilder();
			doc = dBuilder.parse(cqPrefFile);
			doc.getDocumentElement().normalize();

			if (doc != null)
			{
				NodeList nodeList = doc.getElementsByTagName("MaxCapacityOfUriCache");
				// Only the first MaxCapacityOfUriCache element is read, and if there is none,
				// MaxCacheCapacity keeps the value it already had.
				if (nodeList != null && nodeList.getLength() > 0)
				{
					Node node = nodeList.item(0);
					Element elem = (Element) node;
					string cap = elem.getAttribute("value");

					// getAttribute returns an empty string when the attribute is absent, so a
					// missing or empty value falls back to 50000. A non-numeric value makes
					// parseInt throw, the catch logs it, and the two TTL settings below are then
					// never read.
					int capacity = 50000;
					if (cap != null && !java.lang.String.instancehelper_isEmpty(cap))
					{
						capacity = java.lang.Integer.parseInt(cap);
					}

					CQConnectorUtil.MaxCacheCapacity = java.lang.Integer.valueOf(capacity);
				}

				NodeList nodeListSingleTTL = doc.getElementsByTagName("SingleLevelTTL");
				if (nodeListSingleTTL != null && nodeListSingleTTL.getLength() > 0)
				{
					Node node = nodeListSingleTTL.item(0);
					Element elem = (Element) node;
					string val = elem.getAttribute("value");

					// The rule matches the capacity setting: an empty value gives 1000, and a
					// missing element leaves SingleLevelTTL untouched.
					int valint = 1000;
					if (val != null && !java.lang.String.instancehelper_isEmpty(val))
					{
						valint = java.lang.Integer.parseInt(val);
					}

					CQConnectorUtil.SingleLevelTTL = java.lang.Integer.valueOf(valint);
				}

				NodeList nodeListMultiTTL = doc.getElementsByTagName("MultiLevelTTL");
				if (nodeListMultiTTL != null && nodeListMultiTTL.getLength() > 0)
				{
					Node node = nodeListMultiTTL.item(0);
					Element elem = (Element) node;
					string val = elem.getAttribute("value");

					// An empty value gives 2000, and a missing element leaves MultiLevelTTL
					// untouched.
					int valint = 2000;
					if (val != null && !java.lang.String.instancehelper_isEmpty(val))
					{
						valint = java.lang.Integer.parseInt(val);
					}

					CQConnectorUtil.MultiLevelTTL = java.lang.Integer.valueOf(valint);
				}
			}
		}
		catch (Exception x)
		{
			CQConnectorUtil.WriteStackToLog(x);
		}
	}

	/// <summary>
	/// This reads from the cqpreferences.xml file and assigns the OAuth keys from the file to CQConnectorInterface.OauthVariables
	/// 
	/// </summary>
	public static void GetOauthTokenListFromCQPreferenceFile()
	{
		string cqPrefFile = CQConnectorUtil.CQPREFERENCEFILE;
		try
		{
			Document doc = null;
			DocumentBuilderFactory dbFactory = DocumentBuilderFactory.newInstance();
			dbFactory.setFeature("http://xml.org/sax/features/external-general-entities", false);
			dbFactory.setFeature("http://xml.org/sax/features/external-parameter-entities", false);
			DocumentBuilder dBuilder = dbFactory.newDocumentBuilder();
			doc = dBuilder.parse(cqPrefFile);
			doc.getDocumentElement().normalize();

			if (doc != null)
			{
				NodeList nodeList = doc.getElementsByTagName("OauthField");
				// Each OauthField element is handled in document order. Its label is matched
				// case-insensitively against the four key names, and its text comes from the
				// values attribute.
				for (int i = 0; i < nodeList.getLength(); i++)
				{
					Node node = nodeList.item(i);
					Element elem = (Element) node;
					CQConnectorUtil.CQPrefOauthKeys key = null;
					string value = "";
					string label = elem.getAttribute("label");
					string values = elem.getAttribute("values");
					if (java.lang.String.instancehelper_equalsIgnoreCase(label, CQConnectorUtil.CQPrefOauthKeys.ClientId.getCqprefkey()))
					{
						key = CQConnectorUtil.CQPrefOauthKeys.ClientId;
						value = values;
					}
					else if (java.lang.String.instancehelper_equalsIgnoreCase(label, CQConnectorUtil.CQPrefOauthKeys.ClientSecret.getCqprefkey()))
					{
						key = CQConnectorUtil.CQPrefOauthKeys.ClientSecret;
						value = values;
					}
					else if (java.lang.String.instancehelper_equalsIgnoreCase(label, CQConnectorUtil.CQPrefOauthKeys.Scope.getCqprefkey()))
					{
						key = CQConnectorUtil.CQPrefOauthKeys.Scope;
						value = values;
					}
					else if (java.lang.String.instancehelper_equalsIgnoreCase(label, CQConnectorUtil.CQPrefOauthKeys.PrivateKey.getCqprefkey()))
					{
						key = CQConnectorUtil.CQPrefOauthKeys.PrivateKey;
						value = values;
					}

					// Locking on OauthVariables serializes this put with any other code that locks
					// the same object.
					lock (CQConnectorInterface.OauthVariables)
					{
						CQConnectorInterface.OauthVariables.put(key, value);
					}
				}
			}
		}
		catch (Exception x)
		{
			CQConnectorUtil.WriteStackToLog(x);
		}
	}

	/// <summary>
	/// This reads the node dependency file and returns every node with its relative dependents.
	/// 
	/// </summary>
	public static ArrayList parseXML(string xmlFile)
	{
		ArrayList nodeDependency = new ArrayList();
		File xmlF = new File(xmlFile);
		// A missing file returns an empty list without logging. A parse error is logged with the
		// file name, and the method returns only the entries built before the failure.
		if (xmlF.exists())
		{
			try
			{
				DocumentBuilderFactory dbFactory = DocumentBuilderFactory.newInstance();
				dbFactory.setFeature("http://xml.org/sax/features/external-general-entities", false);
				dbFactory.setFeature("http://xml.org/sax/features/external-parameter-entities", false);
				DocumentBuilder dBuilder = dbFactory.newDocumentBuilder();
				Document doc = dBuilder.parse(xmlF);

				NodeList root = doc.getElementsByTagName("node");
				for (int r = 0; r < root.getLength(); r++)
				{
					Node rootNode = root.item(r);
					// The node's own name is the trimmed text that comes before its first child
					// element.
					string nodeName = java.lang.String.instancehelper_trim(rootNode.getFirstChild().getNodeValue());
					CQConnectorUtil.WriteStringToLog("XML PARSE: New node", nodeName);

					ArrayList dependents = new ArrayList();
					// Every element child counts as a dependent whatever its tag, and its path is
					// the text of its first child.
					for (Node child = rootNode.getFirstChild(); child != null; child = child.getNextSibling())
					{
						if (child.getNodeType() == Node.__Fields.ELEMENT_NODE)
						{
							// Only %20 is decoded, because other percent signs become %25 and plus
							// signs become %2b before URLDecoder runs, so they survive literally.
							// For example, a%20b+c%41 becomes a b+c%41, then a b+c%2541, then a
							// b%2bc%2541, and decodes to a b+c%41.
							string node = java.lang.String.instancehelper_replaceAll(java.lang.String.instancehelper_replaceAll(java.lang.String.instancehelper_replaceAll(java.lang.String.instancehelper_trim(child.getFirstChild().getNodeValue()), "%20", " "), "%", "%25"), "\\+", "%2b");
							node = URLDecoder.decode(node, "UTF-8");
							File myNode = new File(node);
							// Absolute paths are logged and dropped. Relative ones are kept with
							// each backslash turned into a forward slash, so sub\file.xml becomes
							// sub/file.xml.
							if (myNode.isAbsolute())
							{
								CQConnectorUtil.WriteStringToLog("XML PARSE: Dependent not added", node);
							}
							else
							{
								CQConnectorUtil.WriteStringToLog("XML PARSE: Dependent added", node);
								dependents.add(node.Replace('\\', '/'));
							}
						}
					}
					// One CQFileNode is added for each node element, even one with no dependents.
					nodeDependency.add(new CQFileNode(nodeName, dependents));
				}

			}
			catch (Exception x)
			{
				CQConnectorUtil.WriteStackToLog(x, xmlFile);
			}
		}
		return nodeDependency;
	}

	/// <summary>
	/// This reads from the traverse.xml and returns all the folders with the node target.
	/// 
	/// </summary>
	public static List parseFolderXML(string xmlFile)
	{
		// Consecutive node elements are grouped by their target attribute. A node with a non-empty
		// target closes the open group and starts a new one, and later nodes without a target join
		// it. For example, A(target=x), B, C(target=y), D gives [(x,[A,B]), (y,[C,D])], each group
		// a SimpleEntry of target and list.
		List groups = new ArrayList();
		File xmlF = new File(xmlFile);
		if (xmlF.exists())
		{
			try
			{
				DocumentBuilderFactory dbFactory = DocumentBuilderFactory.newInstance();
				dbFactory.setFeature("http://xml.org/sax/features/external-general-entities", false);
				dbFactory.setFeature("http://xml.org/sax/features/external-parameter-entities", false);
				DocumentBuilder dBuilder = dbFactory.newDocumentBuilder();
				Document doc = dBuilder.parse(xmlF);

				NodeList root = doc.getElementsByTagName("node");
				ArrayList nodes = new ArrayList();
				string lastTarget = "";
				for (int r = 0; r < root.getLength(); r++)
				{
					Node rootNode = root.item(r);

					string target = ((Element) rootNode).getAttribute("target");
					if (!java.lang.String.instancehelper_isEmpty(target))
					{
						// Nodes that come before the first target have no group name, so they are
						// discarded when the first target appears. A repeated target still starts
						// a separate entry with the same key.
						if (!java.lang.String.instancehelper_isEmpty(lastTarget) && nodes.size() != 0)
						{
							AbstractMap.SimpleEntry entry = new AbstractMap.SimpleEntry(lastTarget, nodes);
							groups.add(entry);
						}
						lastTarget = target;
						nodes = new ArrayList();
					}
					string nodeName = java.lang.String.instancehelper_trim(rootNode.getFirstChild().getNodeValue());
					CQConnectorUtil.WriteStringToLog("XML PARSE: New node", nodeName);

					ArrayList dependents = new ArrayList();
					for (Node child = rootNode.getFirstChild(); child != null; child = child.getNextSibling())
					{
						if (child.getNodeType() == Node.__Fields.ELEMENT_NODE)
						{
							// As in parseXML, only the "%20" spaces are decoded.
							string node = java.lang.String.instancehelper_replaceAll(java.lang.String.instancehelper_replaceAll(java.lang.String.instancehelper_replaceAll(java.lang.String.instancehelper_trim(child.getFirstChild().getNodeValue()), "%20", " "), "%", "%25"), "\\+", "%2b");
							node = URLDecoder.decode(node, "UTF-8");
							File myNode = new File(node);
							if (myNode.isAbsolute())
							{
								CQConnectorUtil.WriteStringToLog("XML PARSE: Dependent not added", node);
							}
							else
							{
								CQConnectorUtil.WriteStringToLog("XML PARSE: Dependent added", node);
								dependents.add(node.Replace('\\', '/'));
							}
						}
					}
					nodes.add(new CQFileNode(nodeName, dependents));
				}

				// The last open group is added only here, after the loop. An exception inside the
				// loop skips this step, so the returned list lacks that group.
				if (!java.lang.String.instancehelper_isEmpty(lastTarget) && nodes.size() != 0)
				{
					AbstractMap.SimpleEntry entry = new AbstractMap.SimpleEntry(lastTarget, nodes);
					groups.add(entry);
				}
			}
			catch (Exception x)
			{
				CQConnectorUtil.WriteStackToLog(x, xmlFile);
			}
		}
		return groups;
	}

	/// <summary>
	/// Parses an XML string returned by the package manager for a particular CQ server to retrieve
	/// the Version of the build. Returns the Version of the build, as a string (character data). 
	/// Returns a null object (not a string with a null value) if the version cannot 
	/// be retrieved from the server.
	/// 
	/// </summary>
	public static string GetVersionFromCQPackageList(string packmgr)
	{
		try
		{
			DocumentBuilderFactory domFactory = DocumentBuilderFactory.newInstance();
			domFactory.setValidating(false);
			domFactory.setFeature("http://xml.org/sax/features/external-general-entities", false);
			domFactory.setFeature("http://xml.org/sax/features/external-parameter-entities", false);
			DocumentBuilder builder = domFactory.newDocumentBuilder();
			InputSource inputSource = new InputSource(new StringReader(packmgr));
			Document document = builder.parse(inputSource);

			XPath xpath = XPathFactory.newInstance().newXPath();
			// Selects the version element of each package whose group child equals the group name
			// in the expression, and only the first match in document order is used.
			XPathExpression versionXPathExpr = xpath.compile("//package[group='com.adobe.fmdita']/version");
			NodeList versionNodeList = (NodeList)versionXPathExpr.evaluate(document, XPathConstants.NODESET);
			// With no match, item(0) is null and the text call throws, so the catch logs it and
			// the method returns null. Malformed input ends the same way.
			Element versionElemNode = (Element) versionNodeList.item(0);
			return versionElemNode.getTextContent();
		}
		catch (Exception x)
		{
			CQConnectorUtil.WriteStackToLog(x);
		}
		return null;
	}
}

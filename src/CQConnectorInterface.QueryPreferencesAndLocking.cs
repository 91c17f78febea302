/*
 * Builds the query-string fragments for a grouped property search from an XML preferences
 * document, finds a user's preference node, records lock tokens there and takes locks on nodes.
 * The read helpers append "name=value&" pairs to a shared StringBuilder, and the instance counter
 * m_prefix numbers the property values inside each group. readSearchTypeAndTagSection drives them
 * in a fixed order: file-type sections under one group index, then tag sections under the next.
 * userPrefNode resolves a preference node that setLockTockenInfo then writes to, and falls back to
 * a shared everyone folder when none is found. Most methods catch every exception, log it and
 * return a default.
 */
using org.json.simple;
using org.json.simple.parser;
using org.w3c.dom;
namespace com.adobe.eacp.connectors.cqconnector;

public partial class CQConnectorInterface : java.lang.Object
{
    /// <summary>
    /// Reads a saved search result from the JSON file named by jsonName and reports whether any hit
    /// is a checked-out node that exists and is not a folder. It returns true at the first such hit
    /// and false when total is zero or negative, when no hit qualifies, or when parsing or lookup
    /// throws (for example, a missing "total" key).
    /// </summary>
    private bool checkSearchResultHasCheckedOutNodes(string cmsSession, string jsonName)
    {
        try
        {
            JSONParser jsonParser = new JSONParser();
            string json = readJsonFile(jsonName);
            JSONObject searchResult = (JSONObject)jsonParser.parse(json);
            long total = ((java.lang.Long)searchResult.get("total")).longValue();
            
            if (total <= 0L)
            {
                return false;
            }
            
            // The user id is fetched once and passed to every CQNode built in the loop.
            string userId = MyHttpClient.GetUserID(cmsSession);
            JSONArray hits = (JSONArray)searchResult.get("hits");
            java.util.Iterator iterator = hits.iterator();
            
            while (iterator.hasNext())
            {
                JSONObject hit = (JSONObject)iterator.next();
                string nodePath = (string)hit.get("jcr:path");
                CQNode node = new CQNode(cmsSession, null, nodePath, userId);
                
                if (node.exists() && !nodeIsFolder(cmsSession, node) && node.isCheckedOut())
                {
                    return true;
                }
            }
        }
        catch (java.lang.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
        }
        
        return false;
    }
    
    /// <summary>
    /// Registers the labelled entries of every element named section: it adds one section element
    /// to m_document under m_element and maps each label to its mimetypes string. A child is taken
    /// only when both attributes are non-empty, and each new Entry starts with include="false". A
    /// repeated label adds a second Entry and overwrites the earlier map value. Returns false only
    /// when an exception is thrown.
    /// </summary>
    private bool readSection(Document doc, string section, java.util.HashMap map)
    {
        bool result = false;
        
        try
        {
            NodeList sectionNodes = doc.getElementsByTagName(section);
            Element sectionElement = null;
            // The new element comes from m_document, not from doc, so the output tree is separate
            // from the parsed input.
            sectionElement = m_document.createElement(section);
            m_element.appendChild(sectionElement);
            
            for (int i = 0; i < sectionNodes.getLength(); i++)
            {
                Node sectionNode = sectionNodes.item(i);
                
                for (Node child = sectionNode.getFirstChild(); child != null; child = child.getNextSibling())
                {
                    if (child.getNodeType() == Node.__Fields.ELEMENT_NODE)
                    {
                        Element childElement = (Element)child;
                        string mimeTypes = childElement.getAttribute("mimetypes");
                        string label = childElement.getAttribute("label");
                        
                        if (!java.lang.String.instancehelper_isEmpty(mimeTypes) && !java.lang.String.instancehelper_isEmpty(label))
                        {
                            Element entryElement = null;
                            entryElement = m_document.createElement("Entry");
                            entryElement.setAttribute("label", label);
                            entryElement.setAttribute("include", "false");
                            sectionElement.appendChild(entryElement);
                            map.put(label, mimeTypes);
                        }
                    }
                }
            }
            
            result = true;
            return result;
        }
        catch (java.lang.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(getStackTrace(e));
            return false;
        }
    }
    
    /// <summary>
    /// Appends one query value for each MIME type mapped to a child's label, so only labels already
    /// registered in map yield output. Each value takes the next m_prefix number. For example, with
    /// group_prefix 1, m_prefix 1 and a label mapped to "image/png, image/jpeg", it appends
    /// "1_group.property.1_value=image/png&amp;1_group.property.2_value=image/jpeg&amp;" and leaves
    /// m_prefix at 3.
    /// </summary>
    private void readSection(Document doc, string section, java.util.HashMap map, java.lang.StringBuilder queryString, int group_prefix)
    {
        try
        {
            NodeList sectionNodes = doc.getElementsByTagName(section);
            
            for (int i = 0; i < sectionNodes.getLength(); i++)
            {
                Node sectionNode = sectionNodes.item(i);
                
                for (Node child = sectionNode.getFirstChild(); child != null; child = child.getNextSibling())
                {
                    if (child.getNodeType() == Node.__Fields.ELEMENT_NODE)
                    {
                        Element childElement = (Element)child;
                        string label = childElement.getAttribute("label");
                        
                        if (!java.lang.String.instancehelper_isEmpty(label) && map.containsKey(label))
                        {
                            // The stored string is split on commas and each piece is trimmed, so
                            // "a, b" yields "a" and "b".
                            string[] mimeTypes = java.lang.String.instancehelper_split((string)map.get(label), ",");
                            
                            for (int j = 0; j < mimeTypes.Length; j++)
                            {
                                string mimeType = mimeTypes[j];
                                queryString.append($"{group_prefix}_group.property.{m_prefix++}_value={java.lang.String.instancehelper_trim(mimeType)}&");
                            }
                        }
                    }
                }
            }
        }
        catch (java.lang.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(getStackTrace(e));
        }
    }
    
    /// <summary>
    /// Like the label-driven overload, but the MIME types are read from the section element's own
    /// mimetypes attribute instead of from its children. The map argument is not read. An absent
    /// attribute gives "", which splits into one empty piece and appends a value with nothing after
    /// "=".
    /// </summary>
    private void readOtherSection(Document doc, string section, java.util.HashMap map, java.lang.StringBuilder queryString, int group_prefix)
    {
        try
        {
            NodeList sectionNodes = doc.getElementsByTagName(section);
            
            for (int i = 0; i < sectionNodes.getLength(); i++)
            {
                Node sectionNode = sectionNodes.item(i);
                
                if (sectionNode.getNodeType() == Node.__Fields.ELEMENT_NODE)
                {
                    Element sectionElement = (Element)sectionNode;
                    string[] mimeTypes = java.lang.String.instancehelper_split(sectionElement.getAttribute("mimetypes"), ",");
                    
                    for (int j = 0; j < mimeTypes.Length; j++)
                    {
                        string mimeType = mimeTypes[j];
                        queryString.append($"{group_prefix}_group.property.{m_prefix++}_value={java.lang.String.instancehelper_trim(mimeType)}&");
                    }
                }
            }
        }
        catch (java.lang.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(getStackTrace(e));
        }
    }

    /// <summary>
    /// Appends queryPrefix with the given attribute of the first element named nodeName,
    /// URL-encoded. Later elements with that name are ignored. With no such element it still
    /// appends "queryPrefix=&amp;", so the parameter is always present.
    /// </summary>
    private void readNodeAttribute(Document doc, string nodeName, string queryPrefix, string attribute, java.lang.StringBuilder queryBuilder)
    {
        try
        {
            NodeList matchingNodes = doc.getElementsByTagName(nodeName);
            int count = matchingNodes.getLength();
            
            if (count > 0)
            {
                Element element = (Element)matchingNodes.item(0);
                string value = element.getAttribute(attribute);
                // The encoder turns spaces into "+", so replacing "+" with "%20" makes "a b" come
                // out as "a%20b".
                queryBuilder.append($"{queryPrefix}={URIUtils.urlEncode(value).Replace("+", "%20")}&");
                return;
            }
            
            queryBuilder.append($"{queryPrefix}=&");
        }
        catch (java.lang.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(getStackTrace(e));
        }
    }
    
    /// <summary>
    /// Appends a daterange on jcr:content/jcr:lastModified for each DateModified element, with from
    /// and to as the bounds. These are copied without URL encoding. Several such elements repeat
    /// the same three keys under the one index.
    /// </summary>
    private void readDateBetweenSection(Document doc, java.lang.StringBuilder queryBuilder, int index)
    {
        try
        {
            NodeList dateNodes = doc.getElementsByTagName("DateModified");
            
            for (int i = 0; i < dateNodes.getLength(); i++)
            {
                Node dateNode = dateNodes.item(i);
                
                if (dateNode.getNodeType() == Node.__Fields.ELEMENT_NODE)
                {
                    Element element = (Element)dateNode;
                    string fromDate = element.getAttribute("from");
                    string toDate = element.getAttribute("to");
                    queryBuilder.append($"{index}_daterange.property=jcr:content/jcr:lastModified&");
                    queryBuilder.append($"{index}_daterange.lowerBound={fromDate}&");
                    queryBuilder.append($"{index}_daterange.upperBound={toDate}&");
                }
            }
        }
        catch (java.lang.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(getStackTrace(e));
        }
    }

    /// <summary>
    /// Builds two OR groups. The file-type sections go under index, continuing the numbering from
    /// the current m_prefix value. The tag sections go under index + 1, with numbering restarted at
    /// 1.
    /// </summary>
    private void readSearchTypeAndTagSection(Document doc, java.lang.StringBuilder queryString, int index)
    {
        try
        {
            readSection(doc, "FmDocuments", m_SearchFileTypeFmDocumentsMap, queryString, index);
            readSection(doc, "Images", m_SearchFileTypeImagesMap, queryString, index);
            readSection(doc, "Multimedia", m_SearchFileTypeMultimediaMap, queryString, index);
            readSection(doc, "Documents", m_SearchFileTypeDocumentsMap, queryString, index);
            readOtherSection(doc, "Others", m_SearchFileTypeOthersMap, queryString, index);
            // The property and p.or lines come after the values, so the values already share index
            // as their group.
            queryString.append($"{index}_group.property=jcr:content/metadata/dc:format&");
            queryString.append($"{index}_group.p.or=true&");
            index++;
            // Resetting m_prefix makes tag values count from 1 again inside their own group.
            m_prefix = 1;
            readSection(doc, "Business", m_SearchTagBusinessMap, queryString, index);
            readSection(doc, "Industry", m_SearchTagIndustryMap, queryString, index);
            readSection(doc, "LifeStyle", m_SearchTagLifeStyleMap, queryString, index);
            readSection(doc, "Nature", m_SearchTagNatureMap, queryString, index);
            readSection(doc, "Vectors", m_SearchTagVectorsMap, queryString, index);
            readOtherSection(doc, "OtherTags", m_SearchTagOtherMap, queryString, index);
            queryString.append($"{index}_group.property=jcr:content/metadata/cq:tags&");
            queryString.append($"{index}_group.p.or=true&");
        }
        catch (java.lang.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(getStackTrace(e));
        }
    }

    /// <summary>
    /// Treats a node as a folder when its type is one of four folder types. If reading the type
    /// throws, it reports false.
    /// </summary>
    private bool nodeIsFolder(string session, CQNode node)
    {
        bool result = false;
        
        try
        {
            string nodeType = node.getNodeType();
            
            if (java.lang.String.instancehelper_equals(nodeType, "rep:AuthorizableFolder") || java.lang.String.instancehelper_equals(nodeType, NT_FOLDER) || java.lang.String.instancehelper_equals(nodeType, SLING_FOLDER) || java.lang.String.instancehelper_equals(nodeType, SLING_ORDERED_FOLDER))
            {
                result = true;
            }
        }
        catch (java.lang.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(getStackTrace(e));
        }
        
        return result;
    }

    /// <summary>
    /// Searches for the common preference file in a fixed order and returns the first node that
    /// exists, or null. The order is the folder mapped to the session, then user-area paths sharded
    /// by the id's leading characters. For userId "alice" the user paths tried are "a/alice",
    /// "a/al/alice" and "a/al/ali/alice" under USER_AREA_FOLDER. An empty id throws at charAt,
    /// which is logged, and null is returned.
    /// </summary>
    private static CQNode userPrefNode(string cmsSession, string userId)
    {
        try
        {
            string prefFolder = (string)m_SessionUserPrefNodeMap.get(cmsSession);
            
            if (prefFolder != null)
            {
                CQNode prefNode = new CQNode(cmsSession, null, $"{prefFolder}/{COMMON_PREFERENCE_FILE}", userId);
                
                if (prefNode.exists())
                {
                    return prefNode;
                }
            }
            
            CQNode userNode = new CQNode(cmsSession, null, $"{USER_AREA_FOLDER}{java.lang.String.instancehelper_charAt(userId, 0)}/{userId}/{COMMON_PREFERENCE_FILE}", userId);
            if (userNode.exists())
            {
                return userNode;
            }
            
            // The two-character shard is tried only for ids longer than 2, and the three-character
            // one only for ids longer than 3.
            if (java.lang.String.instancehelper_length(userId) > 2)
            {
                userNode = new CQNode(cmsSession, null, $"{USER_AREA_FOLDER}{java.lang.String.instancehelper_charAt(userId, 0)}/{java.lang.String.instancehelper_charAt(userId, 0)}{java.lang.String.instancehelper_charAt(userId, 1)}/{userId}/{COMMON_PREFERENCE_FILE}", userId);
                if (userNode.exists())
                {
                    return userNode;
                }
            }
            
            if (java.lang.String.instancehelper_length(userId) > 3)
            {
                userNode = new CQNode(cmsSession, null, $"{USER_AREA_FOLDER}{java.lang.String.instancehelper_charAt(userId, 0)}/{java.lang.String.instancehelper_charAt(userId, 0)}{java.lang.String.instancehelper_charAt(userId, 1)}/{java.lang.String.instancehelper_charAt(userId, 0)}{java.lang.String.instancehelper_charAt(userId, 1)}{java.lang.String.instancehelper_charAt(userId, 2)}/{userId}/{COMMON_PREFERENCE_FILE}", userId);
                if (userNode.exists())
                {
                    return userNode;
                }
            }
        }
        catch (java.lang.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
        }
        
        return null;
    }
    
    /// <summary>
    /// Stores the lock token list in the user's own preference node when one exists. Otherwise it
    /// passes the list, together with userId, to the overload that writes to the shared preference
    /// file in COMMON_EVERYONE_FOLDER.
    /// </summary>
    private static void setLockTockenInfo(string cmsSession, string userId, java.util.List lockTokenList)
    {
        try
        {
            CQNode prefNode = userPrefNode(cmsSession, userId);
            CQConnectorUtil.WriteStringToLog("Set Lock TOKEN preference");
            
            if (prefNode != null && prefNode.exists())
            {
                MyHttpClient.SetUserFMPreferneceInfo(cmsSession, prefNode.getPath(), lockTokenList);
            }
            else
            {
                CQNode everyoneNode = new CQNode(cmsSession, null, $"{COMMON_EVERYONE_FOLDER}/{COMMON_PREFERENCE_FILE}", userId);
                MyHttpClient.SetUserFMPreferneceInfo(cmsSession, everyoneNode.getPath(), userId, lockTokenList);
            }
        }
        catch (java.lang.Exception e)
        {
            CQConnectorUtil.WriteStackToLog(e);
        }
    }
    
    private static java.util.List readTokenInfo(string cmsSession, string userId)
    {
        return getLockTokenInfo(cmsSession, userId);
    }

    /// <summary>
    /// Requests a lock and normalises the result. It returns null on failure and the token,
    /// possibly empty, on success.
    /// </summary>
    private static string lockNode(string cmsSession, string nodePath, string userId, bool ignoreLockTokens)
    {
        CQConnectorUtil.WriteStringToLog("lockNode : Trying to lock node", nodePath);
        string lockToken = MyHttpClient.LockNode(cmsSession, nodePath, userId, ignoreLockTokens);
        CQConnectorUtil.WriteStringToLog($"lockNode :: {lockToken}");
        
        // When tokens matter, an empty token counts as failure and becomes null. When
        // ignoreLockTokens is set, any non-null result, "" included, counts as success.
        if (!ignoreLockTokens)
        {
            if (lockToken != null && !java.lang.String.instancehelper_isEmpty(lockToken))
            {
                CQConnectorUtil.WriteStringToLog($"Lock Succeded with token: {lockToken}", nodePath);
            }
            else
            {
                CQConnectorUtil.AlwaysWriteStringToLog("Lock Failed", nodePath);
                lockToken = null;
            }
        }
        else
        {
            if (lockToken != null)
            {
                CQConnectorUtil.WriteStringToLog("Lock Succeded without token", nodePath);
            }
            else
            {
                CQConnectorUtil.WriteStringToLog("Lock Failed", nodePath);
                lockToken = null;
            }
        }
        
        return lockToken;
    }
    
    /// <summary>
    /// Maps a local file path inside the session's user area to a server path with forward slashes.
    /// Any path outside that area gives "".
    /// </summary>
    private string getCmsFilePathFromFilePath(string cmsSession, string filePath)
    {
        java.util.HashMap sessionUserAreaList = CQConnectorUtil.m_sessionUserAreaMap;
        
        if (java.lang.String.instancehelper_startsWith(filePath, (string)sessionUserAreaList.get(cmsSession)))
        {
            // The session's user-area prefix is cut off before the remaining separators are
            // normalised and split.
            string cmsPath = java.lang.String.instancehelper_substring(filePath, java.lang.String.instancehelper_length((string)CQConnectorUtil.m_sessionUserAreaMap.get(cmsSession)));
            cmsPath = java.lang.String.instancehelper_replace(cmsPath, '\\', '/');
            string[] parts = null;
            parts = java.lang.String.instancehelper_split(cmsPath, "/");
            cmsPath = "";
            
            // The first split parts are dropped: the empty part before a leading slash, the
            // session folder right after it and, when isMainServer is set, the process folder.
            // For example, "\x\a\b" after the area prefix becomes "/a/b".
            for (int i = isMainServer ? 3 : 2; i < parts.Length; i++)
            {
                cmsPath = $"{cmsPath}/";
                cmsPath = $"{cmsPath}{parts[i]}";
            }
            
            return cmsPath;
        }
        
        return "";
    }

    /// <summary>
    /// Both cache methods pass their arguments straight to the shared static inmemCache.
    /// </summary>
    public static CustomPair addToCache(string nodepath, string uri)
    {
        return inmemCache.refer(nodepath, uri);
    }
    
    public static void updateWithResponse(string nodepath, string uri, bool val1, java.util.List values)
    {
        inmemCache.UpdateQueueObjectWithResponse(nodepath, uri, val1, values);
    }

    /// <summary>
    /// Empties m_nodePathMap, so nodes recorded as processed are forgotten.
    /// </summary>
    public virtual void ClearProcessedCacheForConnector()
    {
        m_nodePathMap.clear();
    }

    public CQConnectorInterface()
    {
        // Locale.setDefault changes the default locale for the whole JVM, not just this instance.
        java.util.Locale.setDefault(new java.util.Locale("en", "US"));
    }

    /// <summary>
    /// Returns the path of the session's working application directory and logs it first. It calls
    /// getWorkingApplicationDir once to log and once to return.
    /// </summary>
    public virtual string GetCQApplicationDataDir(string session)
    {
        CQConnectorUtil.WriteStringToLog($"{{GetCQApplicationDataDir}} : key{CQConnectorUtil.getWorkingApplicationDir(session).getPath()}");
        return CQConnectorUtil.getWorkingApplicationDir(session).getPath();
    }
}

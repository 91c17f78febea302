using java.lang;
using java.time;
using java.util;
namespace com.adobe.eacp.connectors.cqconnector;

/// <summary>
/// Cache of lookups keyed by the Java string hash of node path and address. The map keeps entries
/// in insertion order, and the set holds the same keys as the map.
/// </summary>
public class InMemoryCache
{
   /// <summary>
   /// Returns null on a miss or an expired entry, after storing a fresh entry without a result. On
   /// a hit, returns the stored entry with its time refreshed.
   /// </summary>
   public virtual CustomPair refer( string nodepath ,  string Uri)
         {
            int hashOfIncommingMsg = getHash(nodepath,Uri);
            int addFlag  = 0;
            
            if(!hashSet.contains(Integer.valueOf(hashOfIncommingMsg))){
                // Evicts one entry only when the map size equals the capacity exactly.
                if (!doublyQueue.isEmpty() && doublyQueue.size() > 0 && doublyQueue.size() == CACHE_SIZE) {
                  // remove the eldest
                  CustomPair LruInCacheObject  =  FindEldestEntryWithArrayMethod();
                  if(LruInCacheObject != null){
                     CQConnectorUtil.WriteStringToLog("REMOVING FROM CACHE SINCE FULL" + LruInCacheObject.keyS + " = " + LruInCacheObject.valueS + " ," + LruInCacheObject.ecpochTime);
                     doublyQueue.remove(Integer.valueOf(LruInCacheObject.valueI));
                     hashSet.remove(Integer.valueOf(LruInCacheObject.valueI));
                  }
               }
               addFlag = 1;

            }else{
                // cache hit
                CustomPair  NodeToBeReturned = (CustomPair)doublyQueue.get(Integer.valueOf(hashOfIncommingMsg));
                long currentimemilisec = Instant.now().toEpochMilli();
                // The TTL in milliseconds depends on the resolve mode: the single-level setting or
                // the multi-level setting.
                int ttlTouseBasedOnNestedOR = 1000;
               if (CQConnectorUtil.GetResolveOneLevelDepOnOrOf()){
                  ttlTouseBasedOnNestedOR = CQConnectorUtil.SingleLevelTTL.intValue();
               }else
               {
                  ttlTouseBasedOnNestedOR = CQConnectorUtil.MultiLevelTTL.intValue();
               }
                // Math.abs also counts a stored time later than now as elapsed. For example, with
                // a TTL of 1000, a stored time of 5000 and now at 6200, 1200 > 1000, so the entry
                // has expired.
                // An entry stored for another pair with the same hash is replaced as if expired.
                if ( (Math.abs(currentimemilisec - NodeToBeReturned.ecpochTime) > ttlTouseBasedOnNestedOR) || !string.Equals(NodeToBeReturned.keyS, nodepath) || !string.Equals(NodeToBeReturned.valueS, Uri)){
                  // TTL expired 
                  // remove and set flag to readd
                  addFlag = 1;
                  CQConnectorUtil.WriteStringToLog("REMOVING FROM CACHE SINCE TIME EXPIRED" + NodeToBeReturned.keyS + " = " + NodeToBeReturned.valueS + " ," + NodeToBeReturned.ecpochTime);
                  // The key stays in the set, and the re-add below puts it back in the map.
                  doublyQueue.remove(Integer.valueOf(hashOfIncommingMsg));
                }else{
                  // Putting an existing key keeps its insertion position, so only the timestamp
                  // changes.
                  NodeToBeReturned.ecpochTime = currentimemilisec;
                  doublyQueue.put(Integer.valueOf(hashOfIncommingMsg),  NodeToBeReturned);
                  CQConnectorUtil.WriteStringToLog("CACHE HIT " + NodeToBeReturned.keyS + " = " + NodeToBeReturned.valueS + " ," + NodeToBeReturned.ecpochTime);
               }
            }


            if (addFlag == 1){
               CustomPair incomingNodeObject = new CustomPair();
               incomingNodeObject.valueI = hashOfIncommingMsg;
               incomingNodeObject.keyS = nodepath;
               incomingNodeObject.valueS = Uri;
               incomingNodeObject.ecpochTime = Instant.now().toEpochMilli();
               CQConnectorUtil.WriteStringToLog("Adding in CACHE " + incomingNodeObject.keyS + " = " + incomingNodeObject.valueS + " ," + incomingNodeObject.ecpochTime);
               doublyQueue.put(Integer.valueOf(hashOfIncommingMsg), incomingNodeObject);
               hashSet.add(Integer.valueOf(hashOfIncommingMsg));
               return null;
            }else{
               return (CustomPair) doublyQueue.get(Integer.valueOf(hashOfIncommingMsg));  
            }
         }

   /// <summary>
   /// Stores the lookup result on an entry added by refer. Does nothing when the key is not in the
   /// set or its entry holds another pair with the same hash.
   /// </summary>
   public virtual void UpdateQueueObjectWithResponse( string nodepath ,  string Uri,  bool val1, List values)
         {
            int hashOfIncommingMsg = getHash(nodepath,Uri);
            
            if(hashSet.contains(Integer.valueOf(hashOfIncommingMsg))){
               CustomPair currentqueuenodeobject =  (CustomPair)doublyQueue.get(Integer.valueOf(hashOfIncommingMsg));
               if (!string.Equals(currentqueuenodeobject.keyS, nodepath) || !string.Equals(currentqueuenodeobject.valueS, Uri)) return;
               currentqueuenodeobject.key = val1;
               currentqueuenodeobject.value = values;
               doublyQueue.put(Integer.valueOf(hashOfIncommingMsg),currentqueuenodeobject);
            }
         }

         internal InMemoryCache( int capacity)
         {
            // The synchronized wrapper locks each single map call.
            doublyQueue = Collections.synchronizedMap(new LinkedHashMap());
            hashSet = new HashSet();
            CACHE_SIZE = capacity;
         }


  public virtual void clearCache()
         {
            doublyQueue.clear();
            hashSet.clear();
         }

         public virtual int getHash( string nodepath, string Uri)
         {
            return java.lang.String.instancehelper_hashCode(nodepath + "_" + Uri);
         }

       private  CustomPair FindEldestEntryWithArrayMethod()
         {
            if (!doublyQueue.isEmpty() && doublyQueue.size() > 0) {
               // Copies all entries to an array and takes the eldest one: the map keeps insertion
               // order, so the least recently added entry comes first.
               return  (CustomPair)((Map.Entry)doublyQueue.entrySet().toArray()[0]).getValue();
            }
            return null;
         }
         
         public virtual void display()
         {
            Iterator it = doublyQueue.entrySet().iterator();
            while (it.hasNext())
            {
               Map.Entry pair = (Map.Entry) it.next();
               CQConnectorUtil.WriteStringToLog(pair.getKey() + " = " + ((CustomPair) pair.getValue()).keyS + " ," + ((CustomPair) pair.getValue()).valueS + " ," + ((CustomPair) pair.getValue()).ecpochTime);
            }
         }
         private Map doublyQueue;
         private HashSet hashSet;
         private int CACHE_SIZE;
         
}

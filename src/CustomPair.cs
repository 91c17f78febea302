/*
 * Bundles loosely related values as public fields. The constructor sets every string except
 * tokenurl to empty, zeroes the numbers and nulls cookieStore. key therefore starts false, and
 * value and tokenurl start null.
 */
using org.apache.http.client;
namespace com.adobe.eacp.connectors.cqconnector;

public class CustomPair : object
{
	public bool key;
	public java.util.List value;
	public string keyS;
	public string valueS;
	public int valueI;
	public long ecpochTime;
	public string token;
	public string clientId;
	public string username;
	public string aemconfigid;
	public string aemclientid;
	public string aemclientdetails;
	public string tokenurl;
	public string host;
	public string port;
	public string protocol;
	public CookieStore cookieStore;

	public CustomPair()
	{
		keyS = "";
		valueS = "";
		valueI = 0;
		ecpochTime = 0;
		token = "";
		clientId = "";
		username = "";
		aemconfigid = "";
		aemclientid = "";
		aemclientdetails = "";
		host = "";
		port = "";
		protocol = "";
		cookieStore = null;
	}
}

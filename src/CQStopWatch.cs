/*
 * Measures elapsed wall-clock seconds since construction from millisecond timestamps, so 2500 ms
 * gives 2.5.
 */
namespace com.adobe.eacp.connectors.cqconnector;
public class CQStopWatch : object
{
	private readonly long start;

	public CQStopWatch()
	{
		start = java.lang.System.currentTimeMillis();
	}

	public virtual double elapsedTime()
	{
		long now = java.lang.System.currentTimeMillis();
		return (now - start) / 1000.0;
	}
}

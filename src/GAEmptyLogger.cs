/// <summary>
/// Implements IGALogger with every method left empty, so all log and request calls are discarded.
/// </summary>
public class GAEmptyLogger : IGALogger
{
	public void log(string data)
	{
	}

	public void logStartRequest(string url)
	{		
	}

	public void logSuccessfulRequest(string url)
	{
	}

	public void logFailedRequest(string url, string error)
	{
	}
}

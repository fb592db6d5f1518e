/// <summary>
/// Implements IGALogger with empty bodies, so every call is silently discarded.
/// </summary>
public class GAEmptyLogger : IGALogger {
	public GAEmptyLogger() {

	}

	public void log(string data) {
		// Nothing to log
	}

	public void logStartRequest(string url) {
		// Nothing to log
	}
	
	public void logSuccessfulRequest(string url) {
		// Nothing to log
	}
	
	public void logFailedRequest(string url, string error) {
		// Nothing to log
	}
}

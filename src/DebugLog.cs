/// <summary>
/// Logging methods with empty bodies; each call ignores its format and arguments.
/// </summary>
class DebugLog
{
	public static void Print(string format, params System.Object[] paramList) { }
	public static void Warning(string format, params System.Object[] paramList) { }
	public static void Error(string format, params System.Object[] paramList) { }
}

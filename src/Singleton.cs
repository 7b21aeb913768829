/// <summary>
/// This class is used to create singletons via script at a specific time during execution.
/// Use this class for singletons created in scripts that do not need to survive level loads.
/// </summary>
/// <typeparam name="T"></typeparam>
public abstract class Singleton<T> where T : class, new() {
	/// <summary>
	/// Created at type initialization. The new() constraint means T has a public parameterless
	/// constructor, so other instances can still be made.
	/// </summary>
	public static readonly T Instance = new T();
}

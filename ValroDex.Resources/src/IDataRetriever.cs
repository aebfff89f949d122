namespace Common
{
	/// <summary>
	/// What a host hands a resource viewer or editor to fetch data with; it is passed on to the
	/// viewer's process as it is.
	/// </summary>
	public interface IDataRetriever
	{
	}
}

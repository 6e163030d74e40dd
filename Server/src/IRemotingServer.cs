/*
 * Shared fetch contract; object results allow either DataSets or entity objects.
 */
namespace Server
{
	public interface IRemotingServer
	{
		object FetchOrder(int id);
		object FetchOrderLines(int id, int countOfRecords);
		object FetchOrderAndLines(int id, int countOfRecords);
	}
}

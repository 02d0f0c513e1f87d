// Stand-in for the FiveRocks SDK's handler interface: what the game does with a placement's purchase or reward request.
namespace FiveRocksUnity
{
	public interface FiveRocksActionRequestHandler
	{
		void OnPurchaseRequest(string campaignId, string productId);
		void OnRewardRequest(string id, string name, int quantity, string token);
	}
}

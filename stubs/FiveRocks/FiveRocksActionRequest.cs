// Stand-in for the FiveRocks SDK's action request: the purchase or reward that a clicked or closed placement asks the game for.
namespace FiveRocksUnity
{
	public class FiveRocksActionRequest
	{
		readonly bool mIsPurchase;
		readonly string mCampaignId;
		readonly string mProductId;
		readonly string mId;
		readonly string mName;
		readonly int mQuantity;
		readonly string mToken;

		public FiveRocksActionRequest(string campaignId, string productId)
		{
			mIsPurchase = true;
			mCampaignId = campaignId;
			mProductId = productId;
		}

		public FiveRocksActionRequest(string id, string name, int quantity, string token)
		{
			mId = id;
			mName = name;
			mQuantity = quantity;
			mToken = token;
		}

		public void DispatchTo(FiveRocksActionRequestHandler handler)
		{
			if (mIsPurchase) {
				handler.OnPurchaseRequest(mCampaignId, mProductId);
			} else {
				handler.OnRewardRequest(mId, mName, mQuantity, mToken);
			}
		}
	}
}

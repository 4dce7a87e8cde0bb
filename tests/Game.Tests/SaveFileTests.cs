using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
	public class SaveFileTests
	{
		/// <summary>
		/// A component's save bucket, as GigManager and the others use it: changes make it dirty,
		/// finalizing stores the meta data under "META" and makes it clean, and the meta data reads
		/// back from the saved JSON.
		/// </summary>
		[Fact]
		public void BucketDirtyUntilFinalized()
		{
			SaveFile save = new SaveFile(new SaveMetaData("gig_manager", 1));
			save.AddToSave("start_time", 0);
			Assert.True(save.Dirty);

			Assert.True(save.DoFinalize());
			Assert.False(save.Dirty);

			string json = MiniJSON.Json.Serialize(save.Data);
			Dictionary<string, object> loadedData = (Dictionary<string, object>)MiniJSON.Json.Deserialize(json);
			SaveMetaData meta = new SaveMetaData((Dictionary<string, object>)loadedData["META"]);
			Assert.Equal("gig_manager", meta.UniqueId);
			Assert.Equal(1, meta.Version);

			SaveFile loaded = new SaveFile(meta, loadedData);
			Assert.False(loaded.Dirty);
			loaded.RemoveFromSave("missing");
			Assert.False(loaded.Dirty);
			loaded.UpdateInSave("start_time", 5);
			Assert.True(loaded.Dirty);
			Assert.Equal(5, loaded.GetFromSave("start_time"));
			Assert.Null(loaded.GetFromSave("missing"));
		}
	}
}

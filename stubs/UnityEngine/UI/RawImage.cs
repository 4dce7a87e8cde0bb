// Stand-in for Unity's UnityEngine.UI.RawImage: a UI element that shows a texture, held as data.
namespace UnityEngine.UI
{
	public class RawImage : MaskableGraphic
	{
		Texture rawTexture;

		public Texture texture
		{
			get { return rawTexture; }
			set
			{
				if (rawTexture == value)
					return;
				rawTexture = value;
				SetAllDirty();
			}
		}
	}
}

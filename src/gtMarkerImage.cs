/*
 * Each frame, while a marker is assigned, copies that marker's colour and scale onto this image.
 */
using UnityEngine;

using pellaNo;
using pellaNo.Objects;
using pellaNo.UI;

public class gtMarkerImage : gtImage {
	
	[HideInInspector] public gtMarker marker; // Editor populated

	private void Update()
	{
		if(marker != null)
		{
			this.color = marker.markerColour;
			this.transform.localScale = marker.MarkerScale;
		}
	}
}

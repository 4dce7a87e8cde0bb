/*
 * Stand-in for the game's native renderer plugin "AtlasWriter" (a device library in the real app).
 * gtGameManager.Awake asks it which graphics device renders the game. The engine stand-in draws
 * nothing, so this answers gtGameManager.GfxDeviceRenderer.Null (4).
 */
int GetRenderingDevice(void)
{
	return 4;
}

/*
 * Shows an option cell whose icon is an NPC headshot loaded on request rather than a cached
 * sprite, with the NPC's name as its label. SetUp resolves the NPC before calling the base SetUp,
 * because the base calls the overridden SetIcon, which reads npc.UniqueId. The pending request id
 * and the texture on iconImage are shared state: each load callback releases the previous texture,
 * and disabling the cell cancels the request and releases the texture.
 */
using pellaNo.UI;
using UnityEngine;

public class KrewVipOptionCell : SelfieCustOptionCell
{
    [SerializeField] private gtUIText nameText;

    private HeadshotStudio headshotLoader;
    private NPCManager npcMan;
    private string loadingHeadshotId;
    private NPC npc;

    void OnDisable() {
        if (headshotLoader != null) {
            headshotLoader.CancelLoadHeadshot(loadingHeadshotId, ((System.Action<Texture2D>)SetIcon));
            ReleaseHeadshot();
        }
    }

    void OnDestroy() {
        if (headshotLoader != null) {
            ReleaseHeadshot();
        }
    }

    public override void SetUp(ISelfieCustData custOption, CellDelegate onCellSelected, CellDelegate onBuySelected) {
        if (npcMan == null) {
            npcMan = GameManager.Instance.GetGtComponent<NPCManager>();
        }

        if (headshotLoader == null) {
            headshotLoader = GameManager.Instance.GetGtComponent<HeadshotStudio>();
        }

        // Must run before base.SetUp, which calls SetIcon(ISelfieCustData) and so reads npc.
        npc = npcMan.GetNPCByUniqueId(custOption.Id);

        base.SetUp(custOption, onCellSelected, onBuySelected);

        nameText.text = npcMan.GetNPCName(custOption.Id);
    }

    protected override void SetIcon(ISelfieCustData data) {
        iconImage.gameObject.SetActive(false);

        // A request still registered for a different NPC is cancelled before the new one starts;
        // on first use loadingHeadshotId is null.
        if (loadingHeadshotId != npc.UniqueId) {
            headshotLoader.CancelLoadHeadshot(loadingHeadshotId, ((System.Action<Texture2D>)SetIcon));
        }

        loadingHeadshotId = npc.UniqueId;
        headshotLoader.LoadHeadshot(loadingHeadshotId, ((System.Action<Texture2D>)SetIcon));
    }

    /// <summary>
    /// Load callback: releases the texture shown now before taking the new one, and a null texture
    /// leaves the icon hidden.
    /// </summary>
    private void SetIcon(Texture2D headshotTexture) {
        ReleaseHeadshot();
        iconImage.texture = headshotTexture;
        iconImage.gameObject.SetActive(headshotTexture != null);
    }

    private void ReleaseHeadshot() {
        headshotLoader.ReleaseHeadshot(iconImage.texture as Texture2D);
        iconImage.texture = null;
    }
}

using System;
using UnityEngine;

public class Settings : MonoBehaviour
{
    [Serializable]
    public class ShopItem
    {
        public Texture texture;
        public int price;
    }

    public ShopItem[] items;

    public static Settings Instance;

    /// <summary>
    /// Static, so it outlives the scene reload of OnRestart, OnMainMenu and NextLevel.
    /// </summary>
    public static bool Restarting;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// The index is kept under "selecteditem"; the first item when none is kept.
    /// </summary>
    public ShopItem GetSelectedItem()
    {
        return items[PlayerPrefs.GetInt("selecteditem")];
    }

    public bool CanBuySomething()
    {
        var gems = PlayerPrefs.GetInt("gems");
        foreach (var item in items)
        {
            if (item != GetSelectedItem() && gems >= item.price)
                return true;
        }
        return false;
    }

    public void OnOpenShop(GameObject shop, RectTransform shopContent)
    {
        shop.SetActive(true);
    }

    public void OnCloseShop(GameObject shop, RectTransform shopContent)
    {
        shop.SetActive(false);
    }

    public void ShowBanner()
    {
        AdsManager.instance.bannerView.Show();
    }
}

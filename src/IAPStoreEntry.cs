/*
 * Holds one store row's texts and product details; the hidden fields are kept out of the Inspector
 * so they are not edited there.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using Google2u;

public class IAPStoreEntry : MonoBehaviour {
    public Text nameText, priceCostText, currencyGainText, currencyExtraText;
    public GameObject extraContainerObject;

    [HideInInspector] public string id;
    [HideInInspector] public bool isAvailable;
    [HideInInspector] public int amount, num;
    [HideInInspector] public bool isGold;
}

// Stand-in for the storeManager plug-in (the App Store product page): prints the product id.
using UnityEngine;

public static class storeManager
{
    public static void showStoreWithProduct(string id)
    {
        Debug.Log("[App Store] " + id);
    }
}

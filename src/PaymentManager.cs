/*
 * Maps each shop product to a store id, confirmation dialog text and reward action, and routes
 * Android billing through that table. Init registers the ids, subscribes to the purchase manager's
 * purchase, consume and setup events, and loads the store. After billing setup succeeds, product
 * details are fetched and products already owned are re-rewarded. Purchase or Consume freezes time
 * and shows a yes/no dialog. On yes the store is asked, and its callback runs the matching reward
 * through UnlockProducts before EndOffer resumes time. All state is static and shared by these
 * callbacks.
 */
using System;
using System.Collections.Generic;

public class PaymentManager
{
    /// <summary>
    /// The values serve only as keys into shopProducts, so every value needs an entry there;
    /// Purchase and Consume index the dictionary directly and throw KeyNotFoundException for a
    /// value without one.
    /// </summary>
    public enum ShopProduct
    {
        UnlockFunMode,
        UnlockKidsMode,
        UnlockInvincibleMode,
        UnlockAllModes,
        UnlockLocation0,

        PackCrashProtections1,
        PackCrashProtections2,
        UnlimitedCrashProtections,
        AdsRemover,

        UnlockAllCars,
        UnlockCar1,
        UnlockCar2,
        UnlockCar3,
    }

    /// <summary>
    /// These amounts are both added to CrashProtectionFromMode by the two pack products and quoted
    /// in their dialog messages, so changing one changes the reward and the text together.
    /// </summary>
    public const int PACK_CRASH_PROTECTIONS_1 = 5;
    public const int PACK_CRASH_PROTECTIONS_2 = 50;

    /// <summary>
    /// Prepended to every product id, for example AdsRemover becomes the prefix followed by
    /// "ads_remover"; ids in the store must equal these full strings because UnlockProducts matches
    /// SKUs by exact string equality.
    /// </summary>
    private const string IAP_PREFIX = "com.dorrinor.flyingcar.";

    /// <summary>
    /// The id is compared with store SKUs, title and message fill the confirmation dialog, and
    /// OnPurchased applies the reward once the store reports success.
    /// </summary>
    internal class ShopItem
    {
        public string id;
        public string title;
        public string message;
        public Action OnPurchased;
    }

    /// <summary>
    /// One-shot callback that callers set before an offer: it runs after a successful reward and is
    /// then cleared, and EndOffer also clears it, so it never carries over to a later offer.
    /// </summary>
    public static Action OnAfterPurchased;

    /// <summary>
    /// Built by the static initializer on first use of PaymentManager, so GameManager.Instance and
    /// its carDatas must already exist by then; the protection counts and car names in the texts
    /// are read once here and do not follow later changes.
    /// </summary>
    private static readonly Dictionary<ShopProduct, ShopItem> shopProducts = new Dictionary<ShopProduct, ShopItem>()
    {
        {
            ShopProduct.UnlockFunMode,
            new ShopItem()
            { 
                id = IAP_PREFIX + "unlock_fun_mode",
                title = "Do you want to Unlock Fun Mode?",
                message = "Get " + GameManager.Instance.freeProtectionForFun + " crash protections and more time!",
                OnPurchased = () => { GameManager.Instance.UnlockMode(1); }
            }
        },
        {
            ShopProduct.UnlockKidsMode,
            new ShopItem()
            {
                id = IAP_PREFIX + "unlock_kids_mode",
                title = "Do you want to Unlock Kids Mode?",
                message = "Get " + GameManager.Instance.freeProtectionForKids + " crash protections and more time!",
                OnPurchased = () => { GameManager.Instance.UnlockMode(2); }
            }
        },
        {
            ShopProduct.UnlockInvincibleMode,
            new ShopItem()
            {
                id = IAP_PREFIX + "unlock_invincible_mode",
                title = "Do you want to Unlock Invincible Mode?",
                message = "Crash all you want! In this game mode, you are invincible and get more time!",
                OnPurchased = () => { GameManager.Instance.UnlockMode(3); }
            }
        },
        {
            ShopProduct.UnlockAllModes,
            new ShopItem()
            {
                id = IAP_PREFIX + "unlock_all_modes",
                title = "Do you want to Unlock All Game Modes?",
                message = "Unlock all Fun, Kids, and Invincible game modes! Plus, you get all ads removed.",
                OnPurchased = () =>
                {
                    // Buying all modes also sets AdsRemover, which is the ads removal that the
                    // dialog message promises.
                    GameManager.Instance.UnlockAllModes();
                    GameManager.Instance.AdsRemover = true;
                }
            }
        },
        {
            ShopProduct.UnlockLocation0,
            new ShopItem()
            {
                id = IAP_PREFIX + "unlock_location_0",
                title = "Do you want to Unlock All Levels?",
                message = "This will immediately unlock all levels on this location for you!",
                OnPurchased = () =>
                {
                    // After unlocking every level of location 0, the level selection for that
                    // location is prepared again so the newly unlocked levels appear.
                    GameManager.Instance.UnlockAllLevels(0);
                    GuiManager.Instance.PrepareLevelSelection(0);
                }
            }
        },
        {
            ShopProduct.PackCrashProtections1,
            new ShopItem()
            {
                id = IAP_PREFIX + "pack_crash_protections_1",
                title = "Do you want to buy Crash Protections?",
                message = "Get crash protections for current game mode, so you can crash up to " + PACK_CRASH_PROTECTIONS_1 + " times and not have to worry about anything! Have fun!",
                OnPurchased = () => { GameManager.Instance.CrashProtectionFromMode += PACK_CRASH_PROTECTIONS_1; }
            }
        },
        {
            ShopProduct.PackCrashProtections2,
            new ShopItem()
            {
                id = IAP_PREFIX + "pack_crash_protections_2",
                title = "Do you want to buy Crash Protections?",
                message = "Get crash protections for current game mode, so you can crash up to " + PACK_CRASH_PROTECTIONS_2 + " times and not have to worry about anything! Have fun!",
                OnPurchased = () => { GameManager.Instance.CrashProtectionFromMode += PACK_CRASH_PROTECTIONS_2; }
            }
        },
        {
            ShopProduct.UnlimitedCrashProtections,
            new ShopItem()
            {
                id = IAP_PREFIX + "unlimited_crash_protections",
                title = "Do you want to buy Unlimited Crash Protections?",
                message = "Drive as crazy as you want! Now you NEVER have to worry about crashing ever again! You get UNLIMITED crash protections!",
                OnPurchased = () => { GameManager.Instance.UnlimitedCrashProtectionPurchased = true; }
            }
        },
        {
            ShopProduct.AdsRemover,
            new ShopItem()
            {
                id = IAP_PREFIX + "ads_remover",
                title = "Do you want to buy Ads Remover?",
                message = "You get all ads removed!",
                OnPurchased = () => { GameManager.Instance.AdsRemover = true; }
            }
        },
        {
            ShopProduct.UnlockAllCars,
            new ShopItem()
            {
                id = IAP_PREFIX + "unlock_all_cars",
                title = "Do you want to unlock All Cars?",
                message = "Unlock all cars and choose the ride you like!",
                OnPurchased = () => { GameManager.Instance.UnlockAllCars(); }
            }
        },
        {
            ShopProduct.UnlockCar1,
            new ShopItem()
            {
                id = IAP_PREFIX + "unlock_car_1",
                title = "Do you want to unlock " + GetCarName(1) + "?",
                message = "Unlock this car and ride it now!",
                OnPurchased = () => { GameManager.Instance.UnlockCar(1); }
            }
        },
        {
            ShopProduct.UnlockCar2,
            new ShopItem()
            {
                id = IAP_PREFIX + "unlock_car_2",
                title = "Do you want to unlock " + GetCarName(2) + "?",
                message = "Unlock this car and ride it now!",
                OnPurchased = () => { GameManager.Instance.UnlockCar(2); }
            }
        },
        {
            ShopProduct.UnlockCar3,
            new ShopItem()
            {
                id = IAP_PREFIX + "unlock_car_3",
                title = "Do you want to unlock " + GetCarName(3) + "?",
                message = "Unlock this car and ride it now!",
                OnPurchased = () => { GameManager.Instance.UnlockCar(3); }
            }
        },
    };

    /// <summary>
    /// Set by the first Init so that later calls neither register the products nor subscribe the
    /// handlers a second time.
    /// </summary>
    private static bool IsInitialized = false;

    /// <summary>
    /// Checks only the upper bound against carDatas. With three cars, indices 0 to 2 return their
    /// names and index 3 returns "Unknown Car".
    /// </summary>
    static string GetCarName(int index)
    {
        if (index >= GameManager.Instance.carDatas.Length)
        {
            return "Unknown Car";
        }

        return GameManager.Instance.carDatas[index].name;
    }

    #region GooglePlayIAP

    /// <summary>
    /// Can be called more than once: the guarded block runs only on the first call, but LoadStore
    /// runs on every call.
    /// </summary>
    public static void Init()
    {

        if (!IsInitialized)
        {
            IsInitialized = true;

            foreach (var item in shopProducts.Values)
            {
                AndroidInAppPurchaseManager.instance.AddProduct(item.id);
            }

            // Subscribed once because of the IsInitialized guard; a second subscription would run
            // each reward twice per store callback.
            AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
            AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;
            AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;
        }

        // When the store connection finishes, ActionBillingSetupFinished calls OnBillingConnected.
        AndroidInAppPurchaseManager.Instance.LoadStore();
    }

    /// <summary>
    /// Searches linearly for the first item whose id equals the SKU and runs its reward. An unknown
    /// SKU does nothing and leaves OnAfterPurchased set until EndOffer clears it.
    /// </summary>
    static void UnlockProducts(string productIdentifier)
    {
        foreach (var item in shopProducts.Values)
        {
            if (productIdentifier == item.id)
            {
                item.OnPurchased();

                if (OnAfterPurchased != null)
                {
                    // Setting it to null right after invoking it makes the handler fire at most
                    // once, even if several SKUs are rewarded in one restore pass.
                    OnAfterPurchased();
                    OnAfterPurchased = null;
                }

                break;
            }
        }
    }

    // PUBLIC INTERFACE

    public static void Purchase(ShopProduct product)
    {
        // Time stays frozen while the dialog is open and until EndOffer runs, either on decline or
        // after the store's purchase callback.
        UnityEngine.Time.timeScale = 0;
        string productId = shopProducts[product].id;
        var dialog = AndroidDialog.Create(shopProducts[product].title, shopProducts[product].message);

        dialog.ActionComplete += obj =>
        {
            if (obj == AndroidDialogResult.YES)
            {
                AndroidInAppPurchaseManager.Instance.Purchase(productId);
            }
            else
            {
                EndOffer();
            }
        };
    }

    /// <summary>
    /// Follows the same dialog flow as Purchase, but asks the store to consume the product, and the
    /// answer arrives through OnProductConsumed.
    /// </summary>
    public static void Consume(ShopProduct product)
    {
        UnityEngine.Time.timeScale = 0;
        string productId = shopProducts[product].id;
        var dialog = AndroidDialog.Create(shopProducts[product].title, shopProducts[product].message);

        dialog.ActionComplete += obj =>
        {
            if (obj == AndroidDialogResult.YES)
            {
                AndroidInAppPurchaseManager.Instance.Consume(productId);
            }
            else
            {
                EndOffer();
            }
        };
    }

    // PRIVATE

    // Ends an offer when it is declined or the store answers it: time goes on again, and the
    // after-purchase handler of a declined or failed offer is dropped (a paid one has run it).
    private static void EndOffer()
    {
        OnAfterPurchased = null;
        // When the game is paused or ended, timeScale is left at 0 so those states keep the game
        // stopped.
        if (!GameManager.Instance.gamePause && !GameManager.Instance.gameEnd)
        {
            UnityEngine.Time.timeScale = 1;
        }
    }

    /// <summary>
    /// On success the SKU from the store result selects the reward. EndOffer runs in both branches
    /// and after the reward, so a paid offer's after-purchase handler has already fired before it
    /// is cleared.
    /// </summary>
    private static void OnProductPurchased(BillingResult result)
    {
        if (result.isSuccess)
        {
            UnlockProducts(result.purchase.SKU);
        }
        else
        {
            // Shows the store's response code and message to the player.
            AndroidMessage.Create("Product Purchase Failed", result.response.ToString() + " " + result.message);
        }
        EndOffer();

        UnityEngine.Debug.Log("Purchased Responce: " + result.response.ToString() + " " + result.message);
    }

    /// <summary>
    /// Mirrors OnProductPurchased for consume results, with its own failure title and log text.
    /// </summary>
    private static void OnProductConsumed(BillingResult result)
    {
        if (result.isSuccess)
        {
            UnlockProducts(result.purchase.SKU);
        }
        else
        {
            AndroidMessage.Create("Product Cousume Failed", result.response.ToString() + " " + result.message);
        }
        EndOffer();

        UnityEngine.Debug.Log("Cousume Responce: " + result.response.ToString() + " " + result.message);
    }

    private static void OnBillingConnected(BillingResult result)
    {
        // Unsubscribes on first call, and because Init never subscribes it again, later LoadStore
        // calls do not retrigger product retrieval through this handler.
        AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected;

        if (result.isSuccess)
        {
            // Subscribes before the request so that the finish event cannot fire before the
            // handler is attached.
            AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinised;
            AndroidInAppPurchaseManager.Instance.RetrieveProducDetails();
        }

        // This message is shown for both a successful and a failed connection.
        AndroidMessage.Create("Connection Responce", result.response.ToString() + " " + result.message);
        UnityEngine.Debug.Log("Connection Responce: " + result.response.ToString() + " " + result.message);
    }

    private static void OnRetrieveProductsFinised(BillingResult result)
    {
        // Unsubscribed on first result, so the handler runs only once for the single retrieval
        // request.
        AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetrieveProductsFinised;

        if (result.isSuccess)
        {
            UpdateStoreData();
        }
        else
        {
            AndroidMessage.Create("Connection Responce", result.response.ToString() + " " + result.message);
        }
    }

    /// <summary>
    /// Every product that the inventory reports as purchased has its reward action run again, which
    /// restores owned unlocks at each successful store load.
    /// </summary>
    private static void UpdateStoreData()
    {
        foreach (var product in AndroidInAppPurchaseManager.instance.Inventory.Products)
        {
            if (AndroidInAppPurchaseManager.instance.Inventory.IsProductPurchased(product.SKU))
            {
                UnlockProducts(product.SKU);
            }
        }
    }

    #endregion
}

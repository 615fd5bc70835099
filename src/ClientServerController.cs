/*
 * Acts as the client for a set of remote game functions. Each public call gets a token through
 * RetrieveToken, posts its parameters as a form to a fixed endpoint, and hands the reply to
 * HandleFinishedRequest. That handler decodes the returned profile and user data into the caches
 * and PlayerData, then calls the caller's success or failure callback. When b_dryRun is set, which
 * Awake does, most calls skip the network and report success at once. Battle state is mirrored in
 * PlayerPrefs, and purchase restoration runs as a sequential queue driven by i_restoreIndex and
 * l_restoreParams.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using BestHTTP.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

/// <summary>
/// Reachable through the static Instance, which Awake sets and OnDestroy clears, so only the most
/// recently awoken component is reached that way.
/// </summary>
public class ClientServerController : MonoBehaviour
{
    /// <summary>
    /// Receives the decoded "User" object from each successful reply; decoding also pushes values
    /// into the PlayerData passed alongside it.
    /// </summary>
    public PlayerData_Remote cache_playerData = new PlayerData_Remote();
    /// <summary>
    /// Receives the decoded "GameProfile" object from each successful reply, in the same way as
    /// cache_playerData.
    /// </summary>
    public GameProfile cache_gameProfile = new GameProfile();

    public static ClientServerController Instance
    {
        get;
        private set;
    }

    /// <summary>
    /// When true, request methods report success without sending anything, and decoded replies go
    /// into a fresh PlayerData instead of PlayerData.Instance. Awake sets it to true regardless of
    /// the inspector value.
    /// </summary>
    public bool b_dryRun;
    /// <summary>
    /// Read by RetrieveToken and ReportG; set by a dry-run Login and cleared after ResetAccount
    /// succeeds.
    /// </summary>
    public bool b_isLoggedIn;

    /// <summary>
    /// One queued restore request: s_api is appended to the endpoint base, and s_arg and s_param
    /// become one form field name and value. Marked serializable so the queue can show in the
    /// inspector.
    /// </summary>
    [System.Serializable]
    public class RestoreParam
    {
        public string s_api;
        public string s_arg;
        public string s_param;
    }

    /// <summary>
    /// Position of the request currently in flight within l_restoreParams. RestorePurchases sets it
    /// to -1 so that the first increment in RestoreNextPurchase lands on 0.
    /// </summary>
    public int i_restoreIndex;
    public List<RestoreParam> l_restoreParams = new List<RestoreParam>();

    #region Setup
    void test()
    {
        
    }

    /// <summary>
    /// In dry-run mode this marks the session as logged in and invokes _success, which lets the
    /// retry queued by RetrieveToken go ahead.
    /// </summary>
    public void Login(System.Action _success, System.Action<int, string> _failure)
    {
        if (b_dryRun)
        {
            b_isLoggedIn = true;

            Ixnonia.Utils.Callback(_success);

            return;
        }
    }

    /// <summary>
    /// Uses the pattern shared by every server call below. Inside the token callback it builds the
    /// endpoint URI, attaches HandleFinishedRequest as the completion handler, fills the POST form
    /// with the same key/value pairs, then sends. Token failures go straight to _failure.
    /// </summary>
    public void SetName(string _s, System.Action _success = null, System.Action<int, string> _failure = null)
    {
        if (b_dryRun)
        {
            Ixnonia.Utils.Callback(_success);

            return;
        }

        RetrieveToken(delegate (string __token)
        {
            // GetURL returns the base address as given, so the listed pairs reach the server
            // through the form that PostRequest fills.
            Uri url = new Uri(GetURL("https://cloud-functions.example/setName", "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "name", _s));

            HTTPRequest request = new HTTPRequest(url, delegate (HTTPRequest _req, HTTPResponse _res)
            {
                HandleFinishedRequest(_req, _res, _success, _failure);
            });
            
            PostRequest(request, "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "name", _s);

            request.Send();
        }, _failure);
    }

    #endregion

    /// <summary>
    /// On success this records the room and character through SaveBattle, so CheckGiveUp can
    /// abandon the battle later if it is never completed. In dry-run mode _success is called
    /// directly and nothing is recorded.
    /// </summary>
    public void StartBattle(string _roomID, string _cID, System.Action _success = null, System.Action<int, string> _failure = null)
    {
        if (b_dryRun)
        {
            Ixnonia.Utils.Callback(_success);

            return;
        }

        RetrieveToken(delegate (string __token)
        {
            Uri url = new Uri(GetURL("https://cloud-functions.example/startBattle", "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "room", _roomID, "char", _cID));

            HTTPRequest request = new HTTPRequest(url, delegate (HTTPRequest _req, HTTPResponse _res)
            {
                // Adding a delegate to a null _success yields just that delegate, so SaveBattle
                // still runs when the caller passed no callback. When both exist, _success runs
                // first.
                HandleFinishedRequest(_req, _res, _success + delegate {
                    SaveBattle(_roomID, _cID);
                }, _failure);
            });

            PostRequest(request, "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "room", _roomID, "char", _cID);

            request.Send();
        }, _failure);
    }

    /// <summary>
    /// Sends the rank and the player's current hash along with the room and character.
    /// </summary>
    public void CompleteBattle(int _rank, string _roomID, string _cID, System.Action _success = null, System.Action<int, string> _failure = null)
    {
        if (b_dryRun)
        {
            Ixnonia.Utils.Callback(_success);

            return;
        }
        
        RetrieveToken(delegate (string __token)
        {
            Uri url = new Uri(GetURL("https://cloud-functions.example/completeBattle", "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "room", _roomID, "char", _cID, "r", _rank.ToString(), "hc", PlayerData.Instance.s_hash));

            HTTPRequest request = new HTTPRequest(url, delegate (HTTPRequest _req, HTTPResponse _res)
            {
                // Appending StopBattle means the saved battle keys are removed only after the
                // server accepts the result; a failure leaves them in place for CheckGiveUp.
                HandleFinishedRequest(_req, _res, _success + StopBattle, _failure);
            });
            
            PostRequest(request, "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "room", _roomID, "char", _cID, "r", _rank.ToString(), "hc", PlayerData.Instance.s_hash);

            request.Send();
        }, _failure);
    }

    /// <summary>
    /// Completes the battle saved by StartBattle. If nothing is saved, PlayerPrefs.GetString
    /// returns empty strings and those are sent as the room and character.
    /// </summary>
    public void CompleteBattle(int _rank, System.Action _success = null, System.Action<int, string> _failure = null)
    {
        CompleteBattle(_rank, PlayerPrefs.GetString("roomID"), PlayerPrefs.GetString("roomID_cID"), _success, _failure);
    }

    /// <summary>
    /// Abandons a battle; success clears the saved keys through StopBattle, so a later CheckGiveUp
    /// does not send it again.
    /// </summary>
    public void GiveUpBattle(string _roomID, string _cID, System.Action _success = null, System.Action<int, string> _failure = null)
    {
        if (b_dryRun)
        {
            Ixnonia.Utils.Callback(_success);

            return;
        }
        
        RetrieveToken(delegate (string __token)
        {
            Uri url = new Uri(GetURL("https://cloud-functions.example/giveupBattle", "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "room", _roomID, "char", _cID));

            HTTPRequest request = new HTTPRequest(url, delegate (HTTPRequest _req, HTTPResponse _res)
            {
                HandleFinishedRequest(_req, _res, _success + StopBattle, _failure);
            });
            
            PostRequest(request, "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "room", _roomID, "char", _cID);

            request.Send();
        }, _failure);
    }

    /// <summary>
    /// Abandons whatever battle is saved in PlayerPrefs, and does nothing when none is saved.
    /// </summary>
    public void GiveUpBattle()
    {
        CheckGiveUp();
    }

    /// <summary>
    /// Requests a level unlock for one character; the reply's User and GameProfile data reach the
    /// caches through HandleFinishedRequest.
    /// </summary>
    public void UnlockCharLv(string _cID, System.Action _success = null, System.Action<int, string> _failure = null)
    {
        if (b_dryRun)
        {
            Ixnonia.Utils.Callback(_success);

            return;
        }

        RetrieveToken(delegate (string __token)
        {
            Uri url = new Uri(GetURL("https://cloud-functions.example/unlockCharLv", "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "char", _cID));

            HTTPRequest request = new HTTPRequest(url, delegate (HTTPRequest _req, HTTPResponse _res)
            {
                HandleFinishedRequest(_req, _res, _success, _failure);
            });
            
            PostRequest(request, "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "char", _cID);

            request.Send();
        }, _failure);
    }

    /// <summary>
    /// Buys a character by ID; RestoreNextPurchase reaches the same endpoint with an extra "r"
    /// field.
    /// </summary>
    public void BuyChar(string _cID, System.Action _success = null, System.Action<int, string> _failure = null)
    {
        if (b_dryRun)
        {
            Ixnonia.Utils.Callback(_success);

            return;
        }

        RetrieveToken(delegate (string __token)
        {
            Uri url = new Uri(GetURL("https://cloud-functions.example/buyChar", "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "char", _cID));

            HTTPRequest request = new HTTPRequest(url, delegate (HTTPRequest _req, HTTPResponse _res)
            {
                HandleFinishedRequest(_req, _res, _success, _failure);
            });
            
            PostRequest(request, "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "char", _cID);

            request.Send();
        }, _failure);
    }

    /// <summary>
    /// Buys a skin by ID; the restore queue reaches the same endpoint with "r" set to "true".
    /// </summary>
    public void BuySkin(string _sID, System.Action _success = null, System.Action<int, string> _failure = null)
    {
        if (b_dryRun)
        {
            Ixnonia.Utils.Callback(_success);

            return;
        }
        
        RetrieveToken(delegate (string __token)
        {
            Uri url = new Uri(GetURL("https://cloud-functions.example/buySkin", "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "skin", _sID));

            HTTPRequest request = new HTTPRequest(url, delegate (HTTPRequest _req, HTTPResponse _res)
            {
                HandleFinishedRequest(_req, _res, _success, _failure);
            });
            
            PostRequest(request, "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "skin", _sID);

            request.Send();
        }, _failure);
    }

    /// <summary>
    /// Sends the skin ID together with the player's hash.
    /// </summary>
    public void WatchAdFor(string _sID, System.Action _success = null, System.Action<int, string> _failure = null)
    {
        if (b_dryRun)
        {
            Ixnonia.Utils.Callback(_success);

            return;
        }

        RetrieveToken(delegate (string __token)
        {
            Uri url = new Uri(GetURL("https://cloud-functions.example/watchAdFor", "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "skin", _sID, "hc", PlayerData.Instance.s_hash));

            HTTPRequest request = new HTTPRequest(url, delegate (HTTPRequest _req, HTTPResponse _res)
            {
                HandleFinishedRequest(_req, _res, _success, _failure);
            });
            
            PostRequest(request, "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "skin", _sID, "hc", PlayerData.Instance.s_hash);

            request.Send();
        }, _failure);
    }

    /// <summary>
    /// Sends the character ID with the player's hash. A reply whose result holds a boolean eFull of
    /// true also triggers FullyRefillCharEnergy inside HandleFinishedRequest.
    /// </summary>
    public void RefillEnergy(string _cID, System.Action _success = null, System.Action<int, string> _failure = null)
    {
        if (b_dryRun)
        {
            Ixnonia.Utils.Callback(_success);

            return;
        }

        RetrieveToken(delegate (string __token)
        {
            Uri url = new Uri(GetURL("https://cloud-functions.example/refillEnergy", "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "char", _cID, "hc", PlayerData.Instance.s_hash));

            HTTPRequest request = new HTTPRequest(url, delegate (HTTPRequest _req, HTTPResponse _res)
            {
                HandleFinishedRequest(_req, _res, _success, _failure);
            });
            
            PostRequest(request, "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "char", _cID, "hc", PlayerData.Instance.s_hash);

            request.Send();
        }, _failure);
    }

    /// <summary>
    /// After a successful reset b_isLoggedIn is cleared, so the next call through RetrieveToken
    /// goes through Login again.
    /// </summary>
    public void ResetAccount(System.Action _success = null, System.Action<int, string> _failure = null)
    {
        if (b_dryRun)
        {
            Ixnonia.Utils.Callback(_success);

            return;
        }

        RetrieveToken(delegate (string __token)
        {
            Uri url = new Uri(GetURL("https://cloud-functions.example/resetAccount", "token", __token, "bID", PlatformSettings.currentPlatform.bundleID));

            HTTPRequest request = new HTTPRequest(url, delegate (HTTPRequest _req, HTTPResponse _res)
            {
                HandleFinishedRequest(_req, _res, _success + delegate { b_isLoggedIn = false; }, _failure);
            });
            
            PostRequest(request, "token", __token, "bID", PlatformSettings.currentPlatform.bundleID);

            request.Send();
        }, _failure);
    }

    /// <summary>
    /// Sends only the token and bundle ID; any reward change arrives in the reply's User data.
    /// </summary>
    public void DoubleReward(System.Action _success = null, System.Action<int, string> _failure = null) {
        if (b_dryRun)
        {
            Ixnonia.Utils.Callback(_success);

            return;
        }

        RetrieveToken(delegate (string __token)
        {
            Uri url = new Uri(GetURL("https://cloud-functions.example/doubleReward", "token", __token, "bID", PlatformSettings.currentPlatform.bundleID));

            HTTPRequest request = new HTTPRequest(url, delegate (HTTPRequest _req, HTTPResponse _res)
            {
                HandleFinishedRequest(_req, _res, _success, _failure);
            });
            
            PostRequest(request, "token", __token, "bID", PlatformSettings.currentPlatform.bundleID);

            request.Send();
        }, _failure);
    }

    /// <summary>
    /// Reports the current coin count as field "g". With _onlyWhenLoggedIn true and no login yet,
    /// it returns without calling either callback. This check comes before the dry-run shortcut, so
    /// a logged-out dry run reports nothing either.
    /// </summary>
    public void ReportG(bool _onlyWhenLoggedIn = true, System.Action _success = null, System.Action<int, string> _failure = null)
    {
        if (_onlyWhenLoggedIn && !b_isLoggedIn)
            return;

        if (b_dryRun)
        {
            Ixnonia.Utils.Callback(_success);

            return;
        }
        
        RetrieveToken(delegate (string __token)
        {
            Uri url = new Uri(GetURL("https://cloud-functions.example/reportG", "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "g", PlayerData.Instance.i_coins.ToString()));

            HTTPRequest request = new HTTPRequest(url, delegate (HTTPRequest _req, HTTPResponse _res)
            {
                HandleFinishedRequest(_req, _res, _success, _failure);
            });
            
            PostRequest(request, "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "g", PlayerData.Instance.i_coins.ToString());

            request.Send();
        }, _failure);
    }

    /// <summary>
    /// _expectedGems is sent as the "g" field next to the achievement ID.
    /// </summary>
    public void ClaimAchievement(string _achv, int _expectedGems, System.Action _success = null, System.Action<int, string> _failure = null)
    {
        if (b_dryRun)
        {
            Ixnonia.Utils.Callback(_success);

            return;
        }

        RetrieveToken(delegate (string __token)
        {
            Uri url = new Uri(GetURL("https://cloud-functions.example/claimAchievement", "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "achv", _achv, "g", _expectedGems.ToString()));

            HTTPRequest request = new HTTPRequest(url, delegate (HTTPRequest _req, HTTPResponse _res)
            {
                HandleFinishedRequest(_req, _res, _success, _failure);
            });
            
            PostRequest(request, "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "achv", _achv, "g", _expectedGems.ToString());

            request.Send();
        }, _failure);
    }

    /// <summary>
    /// Apart from the token and bundle ID, sends only the player's hash.
    /// </summary>
    public void WatchAdSingle(System.Action _success = null, System.Action<int, string> _failure = null)
    {
        if (b_dryRun)
        {
            Ixnonia.Utils.Callback(_success);

            return;
        }
        
        RetrieveToken(delegate (string __token)
        {
            Uri url = new Uri(GetURL("https://cloud-functions.example/watchAdSingle", "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "hc", PlayerData.Instance.s_hash));

            HTTPRequest request = new HTTPRequest(url, delegate (HTTPRequest _req, HTTPResponse _res)
            {
                HandleFinishedRequest(_req, _res, _success, _failure);
            });
            
            PostRequest(request, "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "hc", PlayerData.Instance.s_hash);

            request.Send();
        }, _failure);
    }

    /// <summary>
    /// Picks the endpoint by runtime: inside the editor the test claim path is used, and everywhere
    /// else the receipt-based one.
    /// </summary>
    public void ClaimIAP(CN_PB.Product _p, string _r, System.Action _success = null, System.Action<int, string> _failure = null)
    {
        if (!Application.isEditor)
        {
            ClaimIAP_Remote(_p, _r, _success, _failure);
        }
        else
        {
            ClaimIAP_Local(_p, _r, _success, _failure);
        }
    }

    /// <summary>
    /// Sends the product's store-specific ID as "rcpt" to the test endpoint; the receipt argument
    /// _r is not part of this request.
    /// </summary>
    public void ClaimIAP_Local(CN_PB.Product _p, string _r, System.Action _success = null, System.Action<int, string> _failure = null)
    {
        if (b_dryRun)
        {
            Ixnonia.Utils.Callback(_success);

            return;
        }

        RetrieveToken(delegate (string __token)
        {
            Uri url = new Uri(GetURL("https://cloud-functions.example/claimIAPBySKU_test", "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "rcpt", _p.definition.storeSpecificId));

            HTTPRequest request = new HTTPRequest(url, delegate (HTTPRequest _req, HTTPResponse _res)
            {
                HandleFinishedRequest(_req, _res, _success, _failure);
            });
            
            PostRequest(request, "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "rcpt", _p.definition.storeSpecificId);

            request.Send();
        }, _failure);
    }

    /// <summary>
    /// Sends the receipt _r as "rcpt" and the store-specific product ID as "iap".
    /// </summary>
    public void ClaimIAP_Remote(CN_PB.Product _p, string _r, System.Action _success = null, System.Action<int, string> _failure = null)
    {
        if (b_dryRun)
        {
            Ixnonia.Utils.Callback(_success);

            return;
        }

        RetrieveToken(delegate (string __token)
        {
            Uri url = new Uri(GetURL("https://cloud-functions.example/claimIAP", "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "rcpt", _r, "iap", _p.definition.storeSpecificId));

            HTTPRequest request = new HTTPRequest(url, delegate (HTTPRequest _req, HTTPResponse _res)
            {
                HandleFinishedRequest(_req, _res, _success, _failure);
            });
            
            PostRequest(request, "token", __token, "bID", PlatformSettings.currentPlatform.bundleID, "rcpt", _r, "iap", _p.definition.storeSpecificId);

            request.Send();
        }, _failure);
    }

    /// <summary>
    /// Treats the presence of "roomID" as the marker of an unfinished battle and sends a give-up
    /// for it without callbacks. StopBattle removes the marker on success.
    /// </summary>
    public void CheckGiveUp()
    {
        if (PlayerPrefs.HasKey("roomID"))
        {
            GiveUpBattle(PlayerPrefs.GetString("roomID"), PlayerPrefs.GetString("roomID_cID"));
        }
    }

    /// <summary>
    /// Both keys are written together and read together by CheckGiveUp and by the short
    /// CompleteBattle overload.
    /// </summary>
    public void SaveBattle(string _roomID, string _cID)
    {
        PlayerPrefs.SetString("roomID", _roomID);
        PlayerPrefs.SetString("roomID_cID", _cID);
    }

    /// <summary>
    /// Deleting absent keys has no effect, so this can run after any completion or give-up.
    /// </summary>
    public void StopBattle()
    {
        PlayerPrefs.DeleteKey("roomID");
        PlayerPrefs.DeleteKey("roomID_cID");
    }

    /// <summary>
    /// Turns a list of purchases into a queue of server calls, then works through the queue one
    /// call at a time. A character purchase is queued only once per character: for "s3_2" followed
    /// by "c3", the first adds buyChar c3 and buySkin s3_2, and the second finds buyChar c3 already
    /// queued. IDs matching no branch go to ProcessIAP immediately, before any queued request runs.
    /// </summary>
    public void RestorePurchases(List<InAppPurchaseInfo> l_info, System.Action _success = null, System.Action<int, string> _failure = null)
    {
        // Because this shared state is reset here, calling the method again while a previous
        // restore is still running leaves both chains advancing the same index.
        l_restoreParams.Clear();
        i_restoreIndex = -1;

        for (int i = 0; i < l_info.Count; i++)
        {
            InAppPurchaseInfo info = l_info[i];

            // Exact matches are tested first, so "c3" and "c3_sale" never reach the "c3_lv" prefix
            // test.
            if (info.ID == "c3" || info.ID == "c3_sale")
            {
                if (l_restoreParams.Find(delegate (RestoreParam __x) { return __x.s_api == "buyChar" && __x.s_param == "c3"; }) == null)
                    l_restoreParams.Add(new RestoreParam { s_api = "buyChar", s_arg = "char", s_param = "c3" });
            }

            else if (info.ID.StartsWith("c3_lv"))
            {
                // No duplicate check here: two level purchases queue two unlock requests for the
                // same character.
                l_restoreParams.Add(new RestoreParam { s_api = "unlockCharLv", s_arg = "char", s_param = "c3" });
            }

            else if (info.ID == "s2_2")
            {
                // A skin purchase first queues its character's purchase, unless already queued, so
                // the character request is sent before the skin request.
                if (l_restoreParams.Find(delegate (RestoreParam __x) { return __x.s_api == "buyChar" && __x.s_param == "c2"; }) == null)
                    l_restoreParams.Add(new RestoreParam { s_api = "buyChar", s_arg = "char", s_param = "c2" });

                l_restoreParams.Add(new RestoreParam { s_api = "buySkin", s_arg = "skin", s_param = "s2_2" });
            }

            else if (info.ID == "s3_2")
            {
                if (l_restoreParams.Find(delegate (RestoreParam __x) { return __x.s_api == "buyChar" && __x.s_param == "c3"; }) == null)
                    l_restoreParams.Add(new RestoreParam { s_api = "buyChar", s_arg = "char", s_param = "c3" });

                l_restoreParams.Add(new RestoreParam { s_api = "buySkin", s_arg = "skin", s_param = "s3_2" });
            }

            else if (info.ID == "s4_2")
            {
                if (l_restoreParams.Find(delegate (RestoreParam __x) { return __x.s_api == "buyChar" && __x.s_param == "c4"; }) == null)
                    l_restoreParams.Add(new RestoreParam { s_api = "buyChar", s_arg = "char", s_param = "c4" });

                l_restoreParams.Add(new RestoreParam { s_api = "buySkin", s_arg = "skin", s_param = "s4_2" });
            }

            else if (info.ID == "s1_3")
            {
                // This skin is queued without any character purchase.
                l_restoreParams.Add(new RestoreParam { s_api = "buySkin", s_arg = "skin", s_param = "s1_3" });
            }

            else
                ProcessIAP(info);
        }

        // Starts the chain; each completed request calls RestoreNextPurchase again. An empty queue
        // reports success at once.
        RestoreNextPurchase(_success, _failure);
    }

    /// <summary>
    /// Advances to the next queued request and sends it with "r" set to "true". Success and failure
    /// of a request both move on, so one rejected item does not stop the rest; _failure is reached
    /// only through token retrieval. With three entries the index goes 0, 1, 2, and the fourth call
    /// sees 3 &gt;= 3 and calls _success. There is no dry-run shortcut here.
    /// </summary>
    public void RestoreNextPurchase(System.Action _success = null, System.Action<int, string> _failure = null)
    {
        i_restoreIndex++;

        if (i_restoreIndex >= l_restoreParams.Count)
        {
            Ixnonia.Utils.Callback(_success);

            return;
        }

        RestoreParam _param = l_restoreParams[i_restoreIndex];

        RetrieveToken(delegate (string __token)
        {
            // The address is the shared prefix plus the API name, for example buySkin for a skin
            // entry.
            Uri url = new Uri(GetURL("https://cloud-functions.example/" + _param.s_api, _param.s_arg, _param.s_param, "r", "true", "token", __token, "bID", PlatformSettings.currentPlatform.bundleID));

            HTTPRequest request = new HTTPRequest(url, delegate (HTTPRequest _req, HTTPResponse _res)
            {
                HandleFinishedRequest(_req, _res,

                delegate ()
                {
                    RestoreNextPurchase(_success, _failure);
                },
                
                delegate (int _c, string _s)
                {
                    RestoreNextPurchase(_success, _failure);
                });
            });
          
            PostRequest(request, _param.s_arg, _param.s_param, "r", "true", "token", __token, "bID", PlatformSettings.currentPlatform.bundleID);

            request.Send();
        }, _failure);
    }

    /// <summary>
    /// Applies purchases that change only local PlayerData. Theme IDs match by prefix, so any ID
    /// beginning with "theme_US" unlocks the same theme; the other IDs match exactly. Both upgrade
    /// IDs set the same five-times flag as freeItemFiveTimes. An ID matching nothing is ignored.
    /// </summary>
    public void ProcessIAP(InAppPurchaseInfo _iap)
    {
        if (_iap.ID.StartsWith("theme_US"))
        {
            PlayerData.Instance.UnlockTheme("US");
        }

        else if (_iap.ID.StartsWith("theme_RU"))
        {
            PlayerData.Instance.UnlockTheme("RU");
        }

        else if (_iap.ID.StartsWith("theme_UK"))
        {
            PlayerData.Instance.UnlockTheme("UK");
        }

        else if (_iap.ID.Equals("theme_ALL"))
        {
            // theme_ALL sets one flag instead of unlocking themes one by one.
            PlayerData.Instance.b_allTheme = true;
        }

        else if (_iap.ID.Equals("headstartBuilding"))
        {
            PlayerData.Instance.b_headstartBuilding = true;
        }

        else if (_iap.ID.Equals("doubleGem"))
        {
            PlayerData.Instance.b_doubleGem = true;
        }

        else if (_iap.ID.Equals("freeItemTwoTimes") || _iap.ID.Equals("freeItemTwoTimesSale"))
        {
            PlayerData.Instance.b_freeItemTwoTimes = true;
        }

        else if (_iap.ID.Equals("freeItemFiveTimes"))
        {
            PlayerData.Instance.b_freeItemFiveTimes = true;
        }

        else if (_iap.ID.Equals("freeItemTwoTimesUpgrade") || _iap.ID.Equals("freeItemTwoTimesUpgradeSale"))
        {
            PlayerData.Instance.b_freeItemFiveTimes = true;
        }

        else if (_iap.ID.Equals("bundle1"))
        {
            PlayerData.Instance.UnlockBundle1();
        }

        else if (_iap.ID.Equals("bundle2"))
        {
            PlayerData.Instance.UnlockBundle2();
        }

        else if (_iap.ID.Equals("bundle3"))
        {
            PlayerData.Instance.UnlockBundle3();
        }
    }

    #region Helpers

    /// <summary>
    /// When auto-login is on and the session is not logged in, this calls Login and retries itself
    /// with the same callbacks once Login succeeds. Login's failure goes to _failure.
    /// </summary>
    private void RetrieveToken(System.Action<string> _success, System.Action<int, string> _failure, bool _autoLogin = true)
    {
        if (_autoLogin && !b_isLoggedIn)
        {
            Login(delegate {
                RetrieveToken(_success, _failure, true);
            }, _failure);

            return;
        }
    }

    /// <summary>
    /// Turns a cancelled or faulted token task into a logged _failure call with code 0 and returns
    /// true so the caller can stop; a task that completed normally returns false.
    /// </summary>
    private bool HandleTokenErrors(Task<string> _task, System.Action<int, string> _failure = null)
    {
        if (_task.IsCanceled)
        {
            Debug.LogError("***** TokenAsync was canceled.");
            Ixnonia.Utils.Callback(_failure, 0, "***** TokenAsync was canceled.");
            return true;
        }

        if (_task.IsFaulted)
        {
            Debug.LogError("***** TokenAsync encountered an error: " + _task.Exception);
            Ixnonia.Utils.Callback(_failure, 0, "***** TokenAsync encountered an error: " + _task.Exception);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Every failure path reports code 0, so callers can tell causes apart only by the message. A
    /// null response, an unparsable body or an "error" key each stop before any data is decoded;
    /// only a "result" key leads to decoding and _success.
    /// </summary>
    private void HandleFinishedRequest(HTTPRequest originalRequest, HTTPResponse response, System.Action _success, System.Action<int, string> _failure)
    {
        if (response == null)
        {
            Debug.LogError("Request finished without a response.");
            Ixnonia.Utils.Callback(_failure, 0, "Request finished without a response.");
            return;
        }

        // Logs the body, status code and message of every response that arrived, error replies
        // included.
        Debug.Log(response.DataAsText);
        Debug.Log(response.StatusCode);
        Debug.Log(response.Message);

        JObject json = null;

        try
        {
            json = JObject.Parse(response.DataAsText);
        }
        catch (Exception e)
        {
            Debug.LogError("Invalid response: " + e.Message);
            Ixnonia.Utils.Callback(_failure, 0, "Invalid response: " + e.Message);
            return;
        }

        if (json == null)
            return;

        // An "error" key takes precedence even when "result" is also present.
        if (json["error"] != null)
        {
            Debug.LogError(json["error"].ToString());
            Ixnonia.Utils.Callback(_failure, 0, json["error"].ToString());
            return;
        }

        if (json["result"] != null)
        {
            JObject result = json["result"] as JObject;

            // GameProfile is decoded before User. In dry-run mode a fresh PlayerData receives the
            // decoded values instead of PlayerData.Instance.
            if (result["GameProfile"] != null)
            {
                JObject gameProfileDataJson = result["GameProfile"] as JObject;

                // Only update the profile in memory, instead of player data on dryRun
                if (!b_dryRun)
                    cache_gameProfile.DecodeJson(gameProfileDataJson, PlayerData.Instance);
                else
                {
                    cache_gameProfile.DecodeJson(gameProfileDataJson, new PlayerData());
                }
            }

            if (result["User"] != null)
            {
                JObject playerDataJson = result["User"] as JObject;

                // The false argument contrasts with FullyResetData, which passes true for the same
                // User object.
                if (!b_dryRun)
                    cache_playerData.DecodeJson(playerDataJson, PlayerData.Instance, false);
                else
                {
                    cache_playerData.DecodeJson(playerDataJson, new PlayerData(), false);
                }
            }

            if (result["eFull"] != null)
            {
                JToken eFull = result["eFull"];
                // Only a JSON boolean true triggers the refill; a string "true" or a number does
                // not. The refill acts on PlayerData.Instance even in dry-run mode.
                if (eFull.Type == JTokenType.Boolean && eFull.ToObject<Boolean>())
                {
                    PlayerData.Instance.FullyRefillCharEnergy();
                }
            }

            // _success runs only after all decoding, so callbacks see the updated data.
            Ixnonia.Utils.Callback(_success);
        }
        else
        {
            Debug.LogError("Response has neither error nor result.");
            Ixnonia.Utils.Callback(_failure, 0, "Response has neither error nor result.");
        }
    }

    /// <summary>
    /// Decodes only the User object, with the third DecodeJson argument set to true. Unlike
    /// HandleFinishedRequest it does not catch parse errors, so a body that is not JSON throws out
    /// of this method.
    /// </summary>
    private void FullyResetData(HTTPResponse response)
    {
        JObject json = JObject.Parse(response.DataAsText);

        if (json["result"] != null)
        {
            JObject result = json["result"] as JObject;

            if (result["User"] != null)
            {
                JObject playerDataJson = result["User"] as JObject;

                if (!b_dryRun)
                    cache_playerData.DecodeJson(playerDataJson, PlayerData.Instance, true);
                else
                {
                    cache_playerData.DecodeJson(playerDataJson, new PlayerData(), true);
                }
            }
        }
    }

    /// <summary>
    /// Returns _url exactly as passed; the arguments are not added to it.
    /// </summary>
    private string GetURL(string _url, params string[] _arguments)
    {
        return _url;
    }

    /// <summary>
    /// Switches the request to POST and adds the arguments to a form as consecutive name/value
    /// pairs: ("token", t, "bID", b) becomes the two fields token=t and bID=b. An odd count throws
    /// when the last name has no value at index i + 1.
    /// </summary>
    private void PostRequest(HTTPRequest _req, params string[] _arguments)
    {
        _req.MethodType = HTTPMethods.Post;
        _req.SetHeader("Content-Type", "application/x-www-form-urlencoded");

        RawJsonForm form = new RawJsonForm();

        for (int i = 0; i < _arguments.Length; i += 2)
        {
            form.AddField(_arguments[i], _arguments[i + 1]);
        }

        // The form must be attached before Send, which every caller does after this returns.
        _req.SetForm(form);

        Debug.Log(_req.Uri);
    }
    #endregion

    #region Handlers
    /// <summary>
    /// Routes each successful store purchase through ProcessIAP. It is paired with removeListeners
    /// in OnDestroy so the static event stops holding a reference to a destroyed component.
    /// </summary>
    public void addListeners()
    {
        IAPController.OnPurchaseSuccess += ProcessIAP;
    }

    public void removeListeners()
    {
        IAPController.OnPurchaseSuccess -= ProcessIAP;
    }

    #endregion

    #region Unity
    /// <summary>
    /// Registers this component as Instance and switches on dry-run mode.
    /// </summary>
    void Awake()
    {
        Instance = this;

        b_dryRun = true;
    }

    void Start()
    {
        addListeners();

        initializeFirebaseAuth();
    }

    /// <summary>
    /// Clears Instance even when another component has since replaced it.
    /// </summary>
    void OnDestroy()
    {
        removeListeners();

        Instance = null;
    }

    void initializeFirebaseAuth()
    {
    }

    void authStateChanged(object sender, System.EventArgs eventArgs)
    {
    }

    void Update()
    {
    }

    #endregion

    #region Debug

    /// <summary>
    /// Logs a sample PlayerData_Remote serialized by Json.NET, to show how the remote data shape is
    /// written out.
    /// </summary>
    [ContextMenu("Debug")]
    void d_debug()
    {
        PlayerData_Remote pd = new PlayerData_Remote
        {
            i_mpCoins = 100000,
            d_chars = new Dictionary<string, CharData_Remote>
                {
                    {
                        "c1", new CharData_Remote
                        {
                            i_energy = 3,
                            i_exp = 0,
                            i_lvl = 1,
                            s_sID = "s1_1",
                            l_sIDs = new List<string>
                            {
                               "s1_1"
                            }
                        }
                    }
                },
            i_exp = 0,
            i_coins = 100000,
            b_google = true,
            b_ios = false,
            s_lastChar = "c1",
            i_lvl = 1,
            s_name = "Guest 54404",
        };

        Debug.LogError(JsonConvert.SerializeObject(pd));
    }

    /// <summary>
    /// Recursively logs a nested Hashtable; a nested table is logged key by key instead of as a
    /// single value.
    /// </summary>
    void d_logHashtable(Hashtable _ht)
    {
        foreach(DictionaryEntry item in _ht)
        {
            Debug.LogError("Key: " + item.Key);

            if (_ht[item.Key] is Hashtable)
                d_logHashtable(_ht[item.Key] as Hashtable);
            else
            {
                Debug.LogError("Value: " + item.Value);
            }
        }
    }

    /// <summary>
    /// Walks a JSON token depth first, bracketing objects and arrays with start and end messages
    /// and logging leaf values as text.
    /// </summary>
    void d_logJToken(JToken _jt)
    {
        if (_jt.Type == JTokenType.Object)
        {
            Debug.LogError("Object start");

            foreach (KeyValuePair<string, JToken> pair in _jt as JObject)
            {
                Debug.LogError("Key: " + pair.Key);

                d_logJToken(pair.Value);
            }

            Debug.LogError("Object end");
        }

        else if (_jt.Type == JTokenType.Array)
        {
            Debug.LogError("Array start");
            
            foreach (JToken arrayToken in _jt as JArray)
            {
                d_logJToken(arrayToken);
            }
            
            Debug.LogError("Array end");
        }

        else
        {
            Debug.LogError("Value:" + _jt.ToString());
        }
    }

    /// <summary>
    /// The inspector fields below feed the context menu actions, so each server call can be tried
    /// from the editor, with results logged by d_success or d_failure.
    /// </summary>
    [Space(100f)]
    public string d_name = string.Empty;
    /// <summary>
    /// SetName is called without callbacks here, so its outcome is not logged.
    /// </summary>
    [ContextMenu("SetName")]
    public void d_setName()
    {
        SetName(d_name);
    }

    public string d_roomID = string.Empty;
    public string d_sID = string.Empty;
    public string d_cID = string.Empty;
    public string d_achID = string.Empty;
    [ContextMenu("Start Battle")]
    public void d_startBattle()
    {
        StartBattle(d_roomID, d_cID, d_success, d_failure);
    }

    public int d_rank = 0;
    [ContextMenu("Complete Battle")]
    public void d_completeBattle()
    {
        CompleteBattle(d_rank, d_roomID, d_cID, d_success, d_failure);
    }

    [ContextMenu("Give Up Battle")]
    public void d_giveUpBattle()
    {
        GiveUpBattle(d_roomID, d_cID, d_success, d_failure);
    }

    [ContextMenu("Unlock Char Lv")]
    public void d_unlockCharLvl()
    {
        UnlockCharLv(d_cID, d_success, d_failure);
    }

    [ContextMenu("Buy Char")]
    public void d_buyChar()
    {
        BuyChar(d_cID, d_success, d_failure);
    }

    [ContextMenu("Buy Skin")]
    public void d_buySkin()
    {
        BuySkin(d_sID, d_success, d_failure);
    }

    [ContextMenu("Watch Ad For Skin")]
    public void d_watchAdForSkin()
    {
        WatchAdFor(d_sID, d_success, d_failure);
    }

    [ContextMenu("Refill Energy")]
    public void d_refillEnergy()
    {
        RefillEnergy(d_cID, d_success, d_failure);
    }

    [ContextMenu("Double Reward")]
    public void d_double()
    {
        DoubleReward(d_success, d_failure);
    }

    [ContextMenu("Report G")]
    public void d_reportG()
    {
        // Passes false so the report is attempted even before login.
        ReportG(false, d_success, d_failure);
    }

    /// <summary>
    /// Claims d_achID with a fixed expected gem count of 10000.
    /// </summary>
    [ContextMenu("Claim Achievement")]
    public void d_cAch()
    {
        ClaimAchievement(d_achID, 10000, d_success, d_failure);
    }
    [ContextMenu("Watch Ads Single")]
    public void d_watchAdsSP()
    {
        WatchAdSingle(d_success, d_failure);
    }

    public void d_success()
    {
        Debug.LogError("Success");
    }

    public void d_failure(int _code, string _s)
    {
        Debug.LogError("Fail: " + _s);
    }

    /// <summary>
    /// Feeds the s_inject sample through the same decoding as a successful reply, but decodes User
    /// before GameProfile and skips the eFull check and callbacks. Malformed sample text makes
    /// JObject.Parse throw.
    /// </summary>
    [ContextMenu("Inject")]
    public void d_inject()
    {
        JObject json = JObject.Parse(s_inject);

        if (json == null)
            return;

        if (json["result"] != null)
        {
            JObject result = json["result"] as JObject;
   
            if (result["User"] != null)
            {
                JObject playerDataJson = result["User"] as JObject;
                
                if (!b_dryRun)
                    cache_playerData.DecodeJson(playerDataJson, PlayerData.Instance, false);
                else
                {
                    cache_playerData.DecodeJson(playerDataJson, new PlayerData(), false);
                }
            }
      
            if (result["GameProfile"] != null)
            {
                JObject gameProfileDataJson = result["GameProfile"] as JObject;

                // Only update the profile in memory, instead of player data on dryRun
                if (!b_dryRun)
                    cache_gameProfile.DecodeJson(gameProfileDataJson, PlayerData.Instance);
                else
                {
                    cache_gameProfile.DecodeJson(gameProfileDataJson, new PlayerData());
                }
            }
        }
    }

    /// <summary>
    /// Sample reply whose User object holds only a nested "so" section; the "lastR" entry beside it
    /// is not read by d_inject.
    /// </summary>
    private string s_inject = @"
{
  ""result"": {
    ""lastR"": {
      ""cExp"": 500,
      ""c"": 1000,
      ""exp"": 4,
      ""char"": {
        ""ID"": ""c3"",
        ""exp"": 12000,
        ""lv"": 1
      }
    },
    ""User"": {
      ""so"": {
        ""buy"": {
          ""c3"": {
            ""iap"": ""net.ixnonia.google.countrycreatorus.coinpack4"",
            ""st"": 1407277307189,
            ""et"": 1607363707189,
            ""m"": 0.5
          }
        }
      }
    }
  }
}
";
    /// <summary>
    /// Sample reply carrying a fuller User object in the short-key form.
    /// </summary>
    private string d_json = @"{
  ""result"": {
    ""User"": {
      ""c"": 100000,
      ""chars"": {
        ""c1"": {
          ""e"": 3,
          ""exp"": 0,
          ""lv"": 1,
          ""s"": ""s1_1"",
          ""skins"": [
            ""s1_1""
          ]
        }
      },
      ""exp"": 0,
      ""g"": 100000,
      ""gp"": true,
      ""iOS"": false,
      ""lastC"": ""c1"",
      ""lv"": 1,
      ""n"": ""Guest 54404""
    }
  }
}
";

/// <summary>
/// Sample reply whose "result" is a string instead of an object.
/// </summary>
private string d_json2 = @"{
""result"": ""test""
}";

    /// <summary>
    /// Logs an escaped sample claim address, then a doubled copy of it through the long-log helper.
    /// </summary>
    [ContextMenu("Debug")]
    public void db() {
        Debug.LogError(Uri.EscapeUriString("https://cloud-functions.example/claimIAP?token=<ID_TOKEN>&bID=net.ixnonia.google.countryCreatorUS&rcpt={\"Store\":\"GooglePlay\"}"));

        Ixnonia.Utils.LongLog("https://cloud-functions.example/claimIAP?token=<ID_TOKEN>&bID=net.ixnonia.google.countryCreatorUS&rcpt={\"Store\":\"GooglePlay\"}https://cloud-functions.example/claimIAP?token=<ID_TOKEN>&bID=net.ixnonia.google.countryCreatorUS&rcpt={\"Store\":\"GooglePlay\"}");
    }

    /// <summary>
    /// Runs RestorePurchases over every purchase listed for the current platform and logs only
    /// whether the chain finished or the token step failed.
    /// </summary>
    [ContextMenu("Restore")]
    public void dr() {
        List<InAppPurchaseInfo> l_test = new List<InAppPurchaseInfo>(PlatformSettings.currentPlatform.inAppPurchaseInfo);

        RestorePurchases(l_test, delegate {
            Debug.LogError("success");
        },
        delegate(int _a, string _b) {
            Debug.LogError("failure");
        });
    }
 
    #endregion
}

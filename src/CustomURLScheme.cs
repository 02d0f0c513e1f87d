/*
 * Keeps a launch URL in PlayerPrefs under "UrlScheme", classifies it into a Type and exposes its
 * query parameters. Classification goes by scheme first: ohttp/ohttps open externally and
 * http/https open in a WebView. Otherwise it goes by path segments, where the first segment picks
 * the action and a second segment picks the target for "jump/" and "show/". Delete removes the
 * stored URL, after which type reports None.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CustomURLScheme
{
    public enum Type
    {
        None,

        // 掲載元情報取得
        Campaign,
        // インストール完了通知
        Install,

        // ジャンプ
        JumpGacha,
        JumpShop,
        JumpSpot,
        JumpRegion,
        JumpEvent,
        JumpNews,
        JumpMessage,
        JumpFriends,
        JumpBingo,
        JumpPvP,

        // 表示
        ShowEvent,	//イベントページ
        ShowNews, //お知らせ

        // 受け取り
        ReceivePresent,
        DrawGacha,

        // 購入
        PurchaseShopItem,

        // 外部のページを開く
        OpenURL,

        // WebViewで外部のページを開く
        OpenURLInWebView,
    }

    public static string url
    {
        get {
            // Returns null when no URL is stored.
            return PlayerPrefs.GetString( "UrlScheme", null );
        }

        set {
            PlayerPrefs.SetString( "UrlScheme", value );
        }
    }

    public static void Delete()
    {
        PlayerPrefs.DeleteKey( "UrlScheme" );
    }

    /// <summary>
    /// Builds a new Uri on every access and gives null for a missing or empty URL; type reads it
    /// several times.
    /// </summary>
    private static Uri uri {
        get {
            if( String.IsNullOrEmpty( url ) )
            {
                return null;
            }
            return new Uri( url );
        }
    }

    public static string scheme {
        get {
            return new Uri( url ).Scheme;
        }
    }

    public static Type type {
        get {
            if( uri == null )
            {
                return Type.None;
            }

            // 外部ブラウザで開くURL
            if( uri.Scheme == "ohttp" || uri.Scheme == "ohttps" )
            {
                return Type.OpenURL;
            }

			//HTTP / HTTPS を含むURLはWebViewで表示
			if( uri.Scheme == "http" || uri.Scheme == "https" )
			{
				return Type.OpenURLInWebView;
			}

            string [ ] paths = uri.Segments;

            // スラッシュを除く
            paths = Array.FindAll( paths , ( string element ) => element != "/" );

            // 一番目のスキーム
            if( paths.Length == 0 )
            {
                // 掲載元情報取得
                if( parameters.ContainsKey( "cid" ) && parameters.ContainsKey( "serial" ) )
                {
                    return Type.Campaign;
                }

                return Type.None;
            }

            // A segment followed by another keeps its trailing slash, so "jump/" and "show/" need
            // a second segment, while "install" or "news" match only as the last segment.
            switch( paths [ 0 ] )
            {
                case "install":
                    // インストール完了通知
                    return Type.Install;

                case "jump/":
                    // ジャンプ
                    if( paths.Length < 2 )
                    {
                        return Type.None;
                    }
                    switch( paths [ 1 ] )
                    {
                        case "gacha":
                            return Type.JumpGacha;

                        case "shop":
                            return Type.JumpShop;

                        case "spot":
                            return Type.JumpSpot;

                        case "region":
                            return Type.JumpRegion;

                        case "event":
                            return Type.JumpEvent;

                        case "news":
                            return Type.JumpNews;

                        case "message":
                            return Type.JumpMessage;

                        case "friends":
                            return Type.JumpFriends;

                        case "bingo":
                            return Type.JumpBingo;
                        case "pvp":
                            return Type.JumpPvP;

                        default:
                            return Type.None;
                    }

                case "show/":
                    // 表示
                    if( paths.Length < 2 )
                    {
                        return Type.None;
                    }
                    switch( paths [ 1 ] )
                    {
                        case "event":
                            return Type.ShowEvent;
                        default:
                            return Type.None;
                    }
                
                case "news":
                	// お知らせ画面を開く
                    return Type.ShowNews;

                // "present" maps to ReceivePresent and "gacha" maps to DrawGacha.
                case "present":
                    // 受け取り
                    return Type.ReceivePresent;

                case "gacha":
                    return Type.DrawGacha;

                case "shop":
                    // 購入
                    return Type.PurchaseShopItem;
            }

            // Any first segment not listed above gives None.
            return Type.None;
        }
    }

    public static Dictionary<string , string> parameters {
        get {
            // Parses the query part of the stored URL into name/value pairs.
            return HttpUtility.ParseQueryString( uri.Query );
        }
    }
}

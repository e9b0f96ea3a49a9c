/*
 * Moves ASP.NET page state out of the hidden field when the portal's configuration enables it. The
 * state goes either into server-side storage (database, cache or file), leaving only a short token
 * in the page, or into gzip-compressed text kept in the field itself. The constructor loads the
 * current portal's settings and configuration once. Save serializes ViewState and ControlState as
 * one Pair, runs size, time, tab and URL filters, then stores the data and swaps in the token.
 * Load reads the field back, recognises a token or the compression prefix, fetches the data and
 * deserializes it into the two properties.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.IO;
using System.IO.Compression;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Framework;

namespace Fenrotor.Business.Fenrotor.SybeVik
{
    /// <summary>
    /// The base class still reads and writes the hidden field; this class only replaces the
    /// ViewState and ControlState values after base.Load and before base.Save.
    /// </summary>
    public class OptimizerPageStatePersister : System.Web.UI.HiddenFieldPageStatePersister
    {
        /// <summary>
        /// A token is this prefix, one storage-type digit and a 32-character GUID, 34 characters in
        /// all; Load recognises a token by that exact length.
        /// </summary>
        private const string ViewStateKeyPrefix = "#";
        /// <summary>
        /// Marks gzip-then-base64 data, whether it sits in the hidden field (client mode) or in a
        /// stored entry.
        /// </summary>
        private const string CompressionKeyPrefix = "!";
        /// <summary>
        /// Set by Load when a stored entry is found, so that Save in the same request updates that
        /// GUID instead of creating a new entry.
        /// </summary>
        private ViewState customViewState = null;
        /// <summary>
        /// Stays null when no portal settings are found; Save tests portalSettings first, so cfg is
        /// not read in that case.
        /// </summary>
        private Configuration cfg;

        private DotNetNuke.Entities.Portals.PortalSettings portalSettings;

        public OptimizerPageStatePersister(System.Web.UI.Page page) : base(page) {
            portalSettings = ServiceLocator<IPortalController, PortalController>.Instance.GetCurrentPortalSettings();

            if (portalSettings != null)
            {
                var cfgCtrl = new ConfigurationController();
                // Configuration is looked up per portal id, so each portal has its own storage
                // type, filters and limits.
                cfg = cfgCtrl.GetCachedConfigurationByPortal(portalSettings.PortalId);
            }
        }

        public override void Load() {
            try {
                // After this call ViewState may hold a token, a compressed string or ordinary
                // state, depending on how Save wrote it.
                base.Load();

                // Requests whose URL contains "fenrotor" keep the standard hidden-field state in
                // both Load and Save, so the two checks must match.
                if (portalSettings == null || this.ViewState == null || this.Page.Request.RawUrl.ToLower().Contains("fenrotor"))
                    return;

                string viewState = this.ViewState.ToString();
                // Example: "#3" followed by a GUID in "N" format (32 hex digits, no dashes) is 34
                // characters and is treated as a token; any other value falls through to the
                // compression check.
                if (viewState.Length == ViewStateKeyPrefix.Length + 1 + 32
                    && viewState.StartsWith(ViewStateKeyPrefix))
                {
                    // Only a single-digit storage type gives a 34-character token that this check
                    // accepts.
                    int viewStateStorageType = int.Parse(viewState.Substring(ViewStateKeyPrefix.Length, 1));
                    var viewStateGUID = viewState.Substring(ViewStateKeyPrefix.Length + 1);

                    if (viewStateStorageType == (int)Global.EnumViewStateStorageType.Database)
                    {
                        //from database
                        var vsCtrl = new ViewStateController();
                        customViewState = vsCtrl.GetViewState(new Guid(viewStateGUID));
                    }
                    else if (viewStateStorageType == (int)Global.EnumViewStateStorageType.Cache)
                    {
                        //from cache
                        var cachedData = (string)this.Page.Cache[Global.CacheKeys.ViewState + "-" + viewStateGUID];
                        // A missing entry (expired or evicted) leaves customViewState null, which
                        // leads to the redirect below.
                        if (cachedData != null)
                        {
                            customViewState = new ViewState();
                            customViewState.ViewStateGUID = new Guid(viewStateGUID);
                            customViewState.PortalID = portalSettings.PortalId;
                            // The stored dates are not read back; the loaded entry gets the
                            // current UTC time.
                            customViewState.CreateDate = DateTime.UtcNow;
                            customViewState.UpdateDate = DateTime.UtcNow;
                            customViewState.Data = cachedData;
                        }
                    }
                    else if (viewStateStorageType == (int)Global.EnumViewStateStorageType.File)
                    {
                        //from file					
                        var filePath = this.Page.Server.MapPath(Global.FilePaths.ModuleFolder + "/" + portalSettings.PortalId.ToString() + "/viewstates/" + viewStateGUID + ".txt");

                        if (System.IO.File.Exists(filePath))
                        {
                            customViewState = new ViewState();
                            customViewState.ViewStateGUID = new Guid(viewStateGUID);
                            customViewState.PortalID = portalSettings.PortalId;
                            customViewState.CreateDate = DateTime.UtcNow;
                            customViewState.UpdateDate = DateTime.UtcNow;
                            customViewState.Data = System.IO.File.ReadAllText(filePath);
                        }
                    }

                    if (customViewState != null)
                    {
                        // Stored data carries the prefix only when compression made it shorter at
                        // save time, so both forms must be accepted here.
                        var data = customViewState.Data.StartsWith(CompressionKeyPrefix) ? Decompress(customViewState.Data.Substring(CompressionKeyPrefix.Length)) : customViewState.Data;
                        // The Pair holds view state first and control state second, the same order
                        // Save serializes them in.
                        var pair = (Pair)this.StateFormatter.Deserialize(data);
                        this.ViewState = pair.First;
                        this.ControlState = pair.Second;
                    }
                    else
                    {
                        // When the token points to data that is gone, the browser is sent back to
                        // the same URL; passing false lets the current response go on instead of
                        // ending it.
                        this.Page.Response.Redirect(this.Page.Request.RawUrl, false);
                    }
                }
                else if (viewState.StartsWith(CompressionKeyPrefix))
                {
                    // Client-mode compressed state: Save put the whole serialized Pair into
                    // ViewState and emptied ControlState, so this single string restores both.
                    var pair = (Pair)this.StateFormatter.Deserialize(Decompress(viewState.Substring(CompressionKeyPrefix.Length)));
                    this.ViewState = pair.First;
                    this.ControlState = pair.Second;
                }
            } catch { }
        }

        public override void Save() {
            try {
                // The "fenrotor" URL exclusion must agree with Load, or a page would write a
                // format that the next request does not expect.
                if (portalSettings == null || !cfg.ViewStateActive || ((this.ViewState == null && this.ControlState == null) || this.Page.Request.RawUrl.ToLower().Contains("fenrotor")))
                {
                    base.Save();
                    return;
                }

                // Diagnostic only: when tracing is on, the page logs several width measurements to
                // the browser console; state handling does not depend on it.
                if (cfg.PageTraceActive)
                {
                    this.Page.ClientScript.RegisterStartupScript(this.GetType(), "rvDebug", @"
<script type=""text/javascript"">
<!--
if ('console' in window) console.log(
( window.innerWidth
+ ' / ' + window.outerWidth
+ ' / ' + screen.width
+ ' / ' + screen.availWidth
+ ' / ' + top.width
+ ' / ' + innerWidth
+ ' / ' + outerWidth
+ ' / ' + document.documentElement.clientWidth
+ ' / ' + document.children[0].clientWidth
+ ' / ' + document.body.clientWidth
+ ' / ' + document.body.clientWidth));
// --></script>"
                        , true);
                }

                //check viewstate size
                var viewState = this.StateFormatter.Serialize(new Pair(this.ViewState, this.ControlState));
		
		// Size limits are compared against the serialized length, before compression; for example,
		// with a minimum of 1000 a 400-character state keeps the standard field. The time limits
		// compare only the UTC time of day.
		if ((cfg.ViewStateMinSize.HasValue && viewState.Length < cfg.ViewStateMinSize.Value || cfg.ViewStateMaxSize.HasValue && viewState.Length > cfg.ViewStateMaxSize.Value
		    ) || (cfg.ViewStateStartTime.HasValue && System.DateTime.UtcNow.TimeOfDay < cfg.ViewStateStartTime.Value.TimeOfDay || cfg.ViewStateStopTime.HasValue && System.DateTime.UtcNow.TimeOfDay > cfg.ViewStateStopTime.Value.TimeOfDay)) {
                    base.Save();
                    return;
                }

                //filter tabs
                if (!string.IsNullOrEmpty(cfg.ViewStateTabFilter))
                {
                    // Filter format: the first character selects the mode and the rest is a
                    // pipe-separated list of tab ids.
                    var tabfound = false;
                    if (cfg.ViewStateTabFilter.Length > 1)
                    {
                        // Example: "0|12|15" becomes "|12|15", which splits into "", "12" and
                        // "15"; the empty entry never matches a tab id.
                        var filtertabs = cfg.ViewStateTabFilter.Substring(1).Split('|');

                        if (portalSettings != null && filtertabs.Contains(portalSettings.ActiveTab.TabID.ToString()))
                        {
                            tabfound = true;
                        }
                    }
                    // Mode "0" means only the listed tabs use custom storage; any other first
                    // character means the listed tabs are the ones excluded.
                    if (cfg.ViewStateTabFilter.Substring(0, 1) == "0")
                    {
                        if (!tabfound)
                        {
                            base.Save();
                            return;
                        }
                    }
                    else
                    {
                        if (tabfound)
                        {
                            base.Save();
                            return;
                        }
                    }
                }

                //filter urls
                if ((!string.IsNullOrEmpty(cfg.ViewStateUrlFilter) && !Regex.Match(this.Page.Request.Url.AbsoluteUri, cfg.ViewStateUrlFilter, RegexOptions.IgnoreCase).Success))
                {
                    // The pattern is matched case-insensitively against the full absolute URL; a
                    // non-matching page keeps the standard field.
                    base.Save();
                    return;
                }
				
		//save local if client
                if (cfg.ViewStateStorageType == (int)Global.EnumViewStateStorageType.Client)
                {
                    // Client mode keeps everything in the page and never creates a server entry or
                    // a token.
                    if (cfg.ViewStateCompressionActive)
                    {
                        string compressedViewState = Compress(viewState);
                        // The compressed form is used only when it is shorter, so an uncompressed
                        // Pair can still reach the field in client mode.
                        if (compressedViewState.Length < viewState.Length)
                        {
                            this.ViewState = CompressionKeyPrefix + compressedViewState;
                            this.ControlState = "";
                        }
                    }
                    base.Save();
                    return;
                }
		
		

                // The first save creates a new GUID. After Load has restored an entry, the same
                // GUID is reused and overwritten, so the token stays the same across postbacks.
                if (this.customViewState == null)
                {
                    this.customViewState = new ViewState();
                    this.customViewState.ViewStateGUID = Guid.NewGuid();
                    this.customViewState.PortalID = portalSettings.PortalId;
                    // Uncompressed data is the default and is replaced only when the compressed
                    // text plus its prefix source is shorter.
                    this.customViewState.Data = viewState;
                    if (cfg.ViewStateCompressionActive)
                    {
                        var compressedViewState = Compress(viewState);
                        if (compressedViewState.Length < viewState.Length)
                        {
                            this.customViewState.Data = CompressionKeyPrefix + compressedViewState;
                        }
                    }
                    this.customViewState.CreateDate = DateTime.UtcNow;
                    this.customViewState.UpdateDate = DateTime.UtcNow;

                    // Cache entries use only a sliding expiration of the configured minutes, so
                    // every save or reuse by GUID refreshes their lifetime.
                    if (cfg.ViewStateStorageType == (int)Global.EnumViewStateStorageType.Database)
                    {
                        //to database
                        var vsCtrl = new ViewStateController();
                        // A new record is inserted here; an entry that Load restored is updated in
                        // the branch below.
                        vsCtrl.Insert(this.customViewState);
                    }
                    else if (cfg.ViewStateStorageType == (int)Global.EnumViewStateStorageType.Cache)
                    {
                        //to cache
                        this.Page.Cache.Insert(Global.CacheKeys.ViewState
                            + "-" + this.customViewState.ViewStateGUID.ToString("N")
                            , this.customViewState.Data, null
                            , System.Web.Caching.Cache.NoAbsoluteExpiration
                            , TimeSpan.FromMinutes(cfg.ViewStateStorageDuration)
                        );
                    }
                    else if (cfg.ViewStateStorageType == (int)Global.EnumViewStateStorageType.File)
                    {
                        //to file
                        var filePath = this.Page.Server.MapPath(Global.FilePaths.ModuleFolder + "/" + portalSettings.PortalId.ToString() + "/viewstates/");
                        // The per-portal folder is created on first use; each GUID gets its own
                        // file, which later saves overwrite.
                        if (!System.IO.Directory.Exists(filePath)) System.IO.Directory.CreateDirectory(filePath);
                        System.IO.File.WriteAllText(filePath + this.customViewState.ViewStateGUID.ToString("N") + ".txt", this.customViewState.Data);                        
                    }
                }
                else
                {
                    // The entry restored by Load is overwritten with the new state; its GUID and
                    // CreateDate stay unchanged.
                    this.customViewState.Data = viewState;
                    if (cfg.ViewStateCompressionActive)
                    {
                        var compressedViewState = Compress(viewState);
                        if (compressedViewState.Length < viewState.Length)
                        {
                            this.customViewState.Data = CompressionKeyPrefix + compressedViewState;                            
                        }
                    }
                    // Only UpdateDate changes on this path.
                    this.customViewState.UpdateDate = DateTime.UtcNow;

                    if (cfg.ViewStateStorageType == (int)Global.EnumViewStateStorageType.Database)
                    {
                        //to database
                        var vsCtrl = new ViewStateController();
                        vsCtrl.Update(this.customViewState);
                    }
                    else if (cfg.ViewStateStorageType == (int)Global.EnumViewStateStorageType.Cache)
                    {
                        //to cache
                        this.Page.Cache.Insert(Global.CacheKeys.ViewState
                            + "-" + this.customViewState.ViewStateGUID.ToString("N")
                            , this.customViewState.Data, null
                            , System.Web.Caching.Cache.NoAbsoluteExpiration
                            , TimeSpan.FromMinutes(cfg.ViewStateStorageDuration)
                        );
                    }
                    else if (cfg.ViewStateStorageType == (int)Global.EnumViewStateStorageType.File)
                    {
                        //to file
                        var filePath = this.Page.Server.MapPath(Global.FilePaths.ModuleFolder + "/" + portalSettings.PortalId.ToString() + "/viewstates/");
                        if (!System.IO.Directory.Exists(filePath)) System.IO.Directory.CreateDirectory(filePath);
                        System.IO.File.WriteAllText(filePath + this.customViewState.ViewStateGUID.ToString("N") + ".txt", this.customViewState.Data);
                    }
                }

                // The token's digit records which store was used, so Load can choose the same
                // store without reading the configuration.
                this.ViewState = ViewStateKeyPrefix + cfg.ViewStateStorageType.ToString() + this.customViewState.ViewStateGUID.ToString("N");
                // ControlState is cleared so the hidden field carries only the token.
                this.ControlState = "";

                // The base writes the token into the hidden field as if it were ordinary state.
                base.Save();
            } catch {
                // On any error the base writes whatever ViewState and ControlState hold at that
                // moment.
                base.Save();
            }     
        }

        /// <summary>
        /// The input must be base64, like the formatter's output. It is decoded to bytes, gzipped,
        /// and encoded back to base64.
        /// </summary>
        public static string Compress(string decompressedString)
        {
            byte[] decompressedBytes = Convert.FromBase64String(decompressedString);
            using (MemoryStream inStream = new MemoryStream())
            {
                // leaveOpen is true so that inStream can still be read after the gzip stream is
                // closed.
                using (GZipStream bigStream = new GZipStream(inStream, CompressionMode.Compress, true))
                {
                    bigStream.Write(decompressedBytes, 0, decompressedBytes.Length);
                    // Closing flushes the final gzip block and footer; reading inStream before
                    // this would return incomplete data.
                    bigStream.Close();
                    return Convert.ToBase64String(inStream.ToArray());
                }
            }
        }

        /// <summary>
        /// Returns base64 again, so StateFormatter.Deserialize receives the same form of text that
        /// Save compressed.
        /// </summary>
        public static string Decompress(string compressedString)
        {
            byte[] compressedBytes = Convert.FromBase64String(compressedString);
            using (MemoryStream inStream = new MemoryStream())
            {
                inStream.Write(compressedBytes, 0, compressedBytes.Length);
                // The stream is rewound so that gzip reads from the first written byte.
                inStream.Position = 0;

                using (GZipStream bigStream = new GZipStream(inStream, CompressionMode.Decompress, true))
                using (MemoryStream outStream = new MemoryStream())
                {

                    // Decompressed bytes are copied 64 at a time until Read returns 0, the end of
                    // the gzip data.
                    byte[] buffer = new byte[64];
                    int read = -1;
                    read = bigStream.Read(buffer, 0, buffer.Length);
                    while (read > 0)
                    {
                        outStream.Write(buffer, 0, read);
                        read = bigStream.Read(buffer, 0, buffer.Length);

                    }
                    bigStream.Close();

                    return Convert.ToBase64String(outStream.ToArray());
                }
            }
        }
    }
}

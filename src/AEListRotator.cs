/*
 * Renders the items of a SharePoint list as an OWL Carousel slideshow inside a classic web part.
 * Personalized properties hold the configuration. CreateChildControls reads a pipe-separated
 * option string and the farm build, then registers the carousel CSS and the scripts, storing its
 * results in private fields that RenderContents later reads, so that call must come first.
 * OnPreRender records a first-use date when no license is configured. RenderContents checks the
 * license, opens the web, list and items, fills the template for each item, and writes the
 * carousel markup, its init script, the popup dialog function, the styles and the optional trace
 * list. Many settings can be overridden by query-string parameters.
 */
using System;
using System.ComponentModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Xml.Serialization;
using System.Collections;
using System.Configuration;
using System.Collections.Generic;
using System.IO;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;

namespace AEListRotatorWebpart
{
    /// <summary>
    /// Web part whose settings live in personalized properties and whose per-request state lives in
    /// private fields shared between CreateChildControls, OnPreRender and RenderContents.
    /// </summary>
    public class AEListRotator : System.Web.UI.WebControls.WebParts.WebPart
    {
        /// <summary>
        /// Written into the trace output only when tracing is on.
        /// </summary>
        public const string version = "2.0.23";
        protected string _SiteName = "";
        protected string _ListName = "";
        protected string _ViewName = "";
        /// <summary>
        /// The default template shows only the field titled Title; placeholders in braces are
        /// replaced per item in RenderContents.
        /// </summary>
        protected string _Template = "{Title}";
        protected string _DetailLink = "view Details..";
        /// <summary>
        /// When the page is hosted in SPFx, RenderContents replaces the literal "320px" in this
        /// style with "100%", so a custom width written another way is kept as is.
        /// </summary>
        protected string _WebpartStyle = "color:white;background-color:#f0f0f0;width:320px";
        /// <summary>
        /// Becomes the CSS rule for the per-instance class AELRitem plus ID, applied to every
        /// slide.
        /// </summary>
        protected string _ItemStyle = "background:dodgerblue;height:320px;padding:12px;color:white";
        protected bool _SuppressHtml = true;
        protected bool _ShowButtons = true;
        protected bool _ShowBulletMenu = false;
        protected bool _LinkTarget = false;
        protected bool _CenterImage = false;
        /// <summary>
        /// Seconds between slides; RenderContents multiplies it by 1000 for autoplayTimeout, and 0
        /// or a negative value turns autoplay off.
        /// </summary>
        protected int _Speed = 5;
        /// <summary>
        /// Options are written as name=value pairs separated by '|', for example
        /// "arrows=inside|top=30", and are parsed in CreateChildControls.
        /// </summary>
        protected string _Options = "";
        protected string _LicenseKey = "";
        /// <summary>
        /// MinValue means no first-use date has been stored yet; OnPreRender sets it, and the
        /// evaluation period in RenderContents counts from it.
        /// </summary>
        protected DateTime _InstallDate = DateTime.MinValue;

        /// <summary>
        /// Static, so it is shared by every instance in the process and goes up once for each
        /// enabled CreateChildControls call.
        /// </summary>
        static int ListRotatorInstanceCounter = 0;

        /// <summary>
        /// Markup collected during the request and written near the end of RenderContents; several
        /// error paths replace it rather than append to it.
        /// </summary>
        private string outputHtml = "";
        /// <summary>
        /// Trace log built as &lt;li&gt; entries; it is gathered even when tracing is off but
        /// written only when trace is true.
        /// </summary>
        private string dmp = "";
        /// <summary>
        /// CSS collected from the css option, the inside-arrow rules and the item style, then
        /// written in a single &lt;style&gt; element.
        /// </summary>
        private string cssStyle = "";
        /// <summary>
        /// For image attachments, a non-empty imageHeight takes precedence over imageWidth.
        /// </summary>
        private string imageWidth = "";
        private string imageHeight = "";
        /// <summary>
        /// Major build number of the farm; 15 or higher switches image and layout paths to the "15"
        /// folders.
        /// </summary>
        private int SPVersion;
        /// <summary>
        /// When this differs from "$", every "$" in the carousel init script is replaced with it.
        /// </summary>
        private string jQueryToken = "$";
        private bool isDisabled = false;
        /// <summary>
        /// Base path for the carousel CSS, the carousel script and the arrow images.
        /// </summary>
        private string imagePath = "/_layouts/images/AEListRotatorWebpart/";
        private bool trace = false;
        /// <summary>
        /// Static, so every instance in the process sees the last value that RenderContents
        /// assigned.
        /// </summary>
        public static string licenseInfo = "";
        /// <summary>
        /// When true, the detail link paragraph starts with a » and a non-breaking space.
        /// </summary>
        private bool linkPrefix = true;
        /// <summary>
        /// Popup sizes are numbers only; "px" is appended when they are written as minWidth and
        /// minHeight.
        /// </summary>
        private string popupWidth = "";
        private string popupHeight = "";
        /// <summary>
        /// Arrow text is placed into the carousel's navText array; the arrows option replaces it
        /// with image tags.
        /// </summary>
        private string arrowLeft = " < ";
        private string arrowRight = " > ";
        /// <summary>
        /// Set only by dialogpopup=0; it makes new-window links open with target=_blank instead of
        /// a SharePoint modal dialog.
        /// </summary>
        private bool noDialogPopup = false;
        /// <summary>
        /// Holds only the inner CAML condition; RenderContents wraps it in &lt;Where&gt; and fills
        /// the {month} and {day} tokens.
        /// </summary>
        private string customCaml = "";
        /// <summary>
        /// The field whose display title matches this name is rendered as the item's first image
        /// attachment instead of its raw value.
        /// </summary>
        private string attachmentColumn = "Attachments";
        /// <summary>
        /// When true, the carousel script is written inline just before the init script instead of
        /// being registered in the page head.
        /// </summary>
        private bool jQueryDeferredLoad = false;
        /// <summary>
        /// Effective value for this request, taken from the property and turned off by html=1 in
        /// the query string.
        /// </summary>
        private bool suppressHtml = true;
        /// <summary>
        /// Raw JavaScript object members copied into the carousel configuration.
        /// </summary>
        private string owlOptions = "";
        private int SPBuild = 0;
        /// <summary>
        /// True when the query string carries an ifr or fid value, meaning the page is rendered
        /// inside an SPFx frame.
        /// </summary>
        private bool isSPFx;
        /// <summary>
        /// True when the query string contains a wp parameter; tile pages get query-string options,
        /// the lk key and a different evaluation notice.
        /// </summary>
        private bool isTile;
        /// <summary>
        /// Effective value for this request: the property, or true when bullets=1 is in the query
        /// string.
        /// </summary>
        private bool showBulletMenu;


        /// <summary>
        /// Passed to OpenWeb on the current site collection; when empty the current web is used,
        /// and a site query-string parameter overrides it.
        /// </summary>
        [System.Web.UI.WebControls.WebParts.WebDescription("Enter the name of the site"), System.Web.UI.WebControls.WebParts.Personalizable, System.Web.UI.WebControls.WebParts.WebBrowsable(true), System.Web.UI.WebControls.WebParts.WebDisplayName("Site Name")]
        public String SiteName
        {
            get
            {
                return this._SiteName;
            }
            set
            {
                this._SiteName = value;
            }
        }

        /// <summary>
        /// Looked up by title in the web's Lists collection; a list query-string parameter
        /// overrides it, and an empty value produces a prompt instead of a carousel.
        /// </summary>
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true), System.Web.UI.WebControls.WebParts.Personalizable, System.Web.UI.WebControls.WebParts.WebDisplayName("List Name"), System.Web.UI.WebControls.WebParts.WebDescription("Enter the name of the list")]
        public String ListName
        {
            get
            {
                return this._ListName;
            }
            set
            {
                this._ListName = value;
            }
        }

        /// <summary>
        /// Optional; when set, the view's items are used and a missing view stops rendering with a
        /// message. A view query-string parameter overrides it.
        /// </summary>
        [System.Web.UI.WebControls.WebParts.Personalizable, System.Web.UI.WebControls.WebParts.WebDisplayName("View Name"), System.Web.UI.WebControls.WebParts.WebDescription("Enter the name of the List View (optional)"), System.Web.UI.WebControls.WebParts.WebBrowsable(true)]
        public String ViewName
        {
            get
            {
                return this._ViewName;
            }
            set
            {
                this._ViewName = value;
            }
        }

        /// <summary>
        /// Supports {Field}, {InternalName}, {Field/verbose}, {Field/date},
        /// {Field/more:N;ellipsis}, and the tokens [tip], [onclick] and [detailURL]; a template
        /// query-string parameter replaces it after HTML encoding.
        /// </summary>
        [System.Web.UI.WebControls.WebParts.WebDescription("optionally enter the field template"), System.Web.UI.WebControls.WebParts.WebDisplayName("Field Template"), System.Web.UI.WebControls.WebParts.WebBrowsable(true), System.Web.UI.WebControls.WebParts.Personalizable]
        public String Template
        {
            get
            {
                return this._Template;
            }
            set
            {
                this._Template = value;
            }
        }

        /// <summary>
        /// Either plain link text, "text=Field" to open a popup with that field's content, or
        /// "text={Field}" to use that field's value as the link address.
        /// </summary>
        [System.Web.UI.WebControls.WebParts.WebDescription("Enter the optional text to be displayed for the link to the item's Details page"), System.Web.UI.WebControls.WebParts.WebBrowsable(true), System.Web.UI.WebControls.WebParts.WebDisplayName("Detail Link Text"), System.Web.UI.WebControls.WebParts.Personalizable]
        public String DetailLink
        {
            get
            {
                return this._DetailLink;
            }
            set
            {
                this._DetailLink = value;
            }
        }

        /// <summary>
        /// The whole value is HTML-encoded into the style attribute of the outer container div.
        /// </summary>
        [System.Web.UI.WebControls.WebParts.WebDescription("Webpart Container SS style"), System.Web.UI.WebControls.WebParts.WebBrowsable(true), System.Web.UI.WebControls.WebParts.WebDisplayName("Webpart Style"), System.Web.UI.WebControls.WebParts.Personalizable]
        public String WebpartStyle
        {
            get
            {
                return this._WebpartStyle;
            }
            set
            {
                this._WebpartStyle = value;
            }
        }

        [System.Web.UI.WebControls.WebParts.Personalizable, System.Web.UI.WebControls.WebParts.WebBrowsable(true), System.Web.UI.WebControls.WebParts.WebDisplayName("Item Style"), System.Web.UI.WebControls.WebParts.WebDescription("Item CSS style")]
        public String ItemStyle
        {
            get
            {
                return this._ItemStyle;
            }
            set
            {
                this._ItemStyle = value;
            }
        }

        /// <summary>
        /// Tag stripping applies only to fields whose value type is System.String, and html=1 in
        /// the query string turns it off.
        /// </summary>
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true), System.Web.UI.WebControls.WebParts.WebDescription("Suppress the HTML tags in the item body"), System.Web.UI.WebControls.WebParts.Personalizable, System.Web.UI.WebControls.WebParts.WebDisplayName("Suppress HTML")]
        public bool SuppressHtml
        {
            get
            {
                return this._SuppressHtml;
            }
            set
            {
                this._SuppressHtml = value;
            }
        }

        /// <summary>
        /// Maps to the carousel's nav setting; buttons=0 in the query string turns the buttons off.
        /// </summary>
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true), System.Web.UI.WebControls.WebParts.Personalizable, System.Web.UI.WebControls.WebParts.WebDescription("display or hide the 'Previous' and 'Next' buttons"), System.Web.UI.WebControls.WebParts.WebDisplayName("Show Navigation Buttons")]
        public bool ShowButtons
        {
            get
            {
                return this._ShowButtons;
            }
            set
            {
                this._ShowButtons = value;
            }
        }
        /// <summary>
        /// Maps to the carousel's dots setting and lowers the default top offset of inside arrows
        /// from 40% to 35%.
        /// </summary>
        [System.Web.UI.WebControls.WebParts.Personalizable, System.Web.UI.WebControls.WebParts.WebDescription("display bullet menu to interactively choose another item"), System.Web.UI.WebControls.WebParts.WebBrowsable(true), System.Web.UI.WebControls.WebParts.WebDisplayName("Show Navigation Dots")]
        public bool ShowBulletMenu
        {
            get
            {
                return this._ShowBulletMenu;
            }
            set
            {
                this._ShowBulletMenu = value;
            }
        }

        /// <summary>
        /// When on, the detail link opens in a SharePoint modal dialog or, failing that, in a new
        /// window; target=newtab in the query string forces it on.
        /// </summary>
        [System.Web.UI.WebControls.WebParts.WebBrowsable(true), System.Web.UI.WebControls.WebParts.WebDescription("Open item in new window"), System.Web.UI.WebControls.WebParts.Personalizable, System.Web.UI.WebControls.WebParts.WebDisplayName("Open Links in new window")]
        public bool LinkTarget
        {
            get
            {
                return this._LinkTarget;
            }
            set
            {
                this._LinkTarget = value;
            }
        }

        [System.Web.UI.WebControls.WebParts.WebDescription("Horizontally center the web part in the available space"), System.Web.UI.WebControls.WebParts.Personalizable, System.Web.UI.WebControls.WebParts.WebBrowsable(true), System.Web.UI.WebControls.WebParts.WebDisplayName("Center List Rotator")]
        public bool CenterImage
        {
            get
            {
                return this._CenterImage;
            }
            set
            {
                this._CenterImage = value;
            }
        }


        /// <summary>
        /// A speed query-string parameter overrides this when it parses as an integer.
        /// </summary>
        [System.Web.UI.WebControls.WebParts.WebDisplayName("Slideshow speed (s)"), System.Web.UI.WebControls.WebParts.Personalizable, System.Web.UI.WebControls.WebParts.WebBrowsable(true), System.Web.UI.WebControls.WebParts.WebDescription("Slideshow frame transition in seconds. Enter '0' to disable Autoplay")]
        public int Speed
        {
            get
            {
                return this._Speed;
            }
            set
            {
                this._Speed = value;
            }
        }
        [System.Web.UI.WebControls.WebParts.WebDisplayName("Options"), System.Web.UI.WebControls.WebParts.Personalizable, System.Web.UI.WebControls.WebParts.WebBrowsable(true), System.Web.UI.WebControls.WebParts.WebDescription("Enter additional web part options as needed")]
        public string Options
        {
            get
            {
                return this._Options;
            }
            set
            {
                this._Options = value;
            }
        }

        /// <summary>
        /// First source checked for a key; an empty value falls back to web.config settings, a
        /// license file and, on tile pages, the query string.
        /// </summary>
        [System.Web.UI.WebControls.WebParts.Personalizable, System.Web.UI.WebControls.WebParts.WebDisplayName("License Key"), System.Web.UI.WebControls.WebParts.WebBrowsable(true), System.Web.UI.WebControls.WebParts.WebDescription("Enter your Product License Key")]
        public string LicenseKey
        {
            get
            {
                return this._LicenseKey;
            }
            set
            {
                this._LicenseKey = value;
            }
        }

        /// <summary>
        /// Hidden from the property pane; OnPreRender sets and persists it the first time it runs
        /// without any license configuration.
        /// </summary>
        [System.Web.UI.WebControls.WebParts.WebDisplayName("Install Date"), System.Web.UI.WebControls.WebParts.Personalizable, System.Web.UI.WebControls.WebParts.WebBrowsable(false)]
        public DateTime InstallDate
        {
            get
            {
                return _InstallDate;
            }
            set
            {
                _InstallDate = value;
            }
        }



        /// <summary>
        /// Ensures that our custom editor is picked up magically
        /// </summary>
        /// <returns></returns>
        public override System.Web.UI.WebControls.WebParts.EditorPartCollection CreateEditorParts()
        {
            ArrayList editorArray = new ArrayList();
            MyEditor edPart = new MyEditor();
            // Deriving the editor part ID from the web part ID keeps it unique when several
            // instances sit on one page.
            edPart.ID = this.ID + "_editorPart";

            // The collection holds this single editor part.
            editorArray.Add(edPart);

            return new System.Web.UI.WebControls.WebParts.EditorPartCollection(editorArray);
        }







        /// <summary>
        /// Sets up the request state that RenderContents depends on: disabled and host flags,
        /// parsed options, farm version, arrow styling, and the CSS and script registrations.
        /// </summary>
        protected override void CreateChildControls()
        {

            // A disabled instance registers nothing here, and OnPreRender and RenderContents
            // return at once.
            isDisabled = (Page.Request.QueryString["AEdisabled"] == "1") || Title.EndsWith("/disabled");
            if (isDisabled) { return; }
            ListRotatorInstanceCounter = ListRotatorInstanceCounter + 1;

            // Tracing can also be switched on by the trace option parsed below.
            trace = (System.Web.HttpContext.Current.Request.QueryString["AEtrace"] == "1");
            // Either SPFx frame parameter is enough to treat the request as SPFx hosted.
            isSPFx = ((!System.String.IsNullOrEmpty(Page.Request.QueryString["ifr"])) ||
                (!System.String.IsNullOrEmpty(Page.Request.QueryString["fid"])));
            isTile = !(System.Web.HttpContext.Current.Request.QueryString["wp"] == null);
            // Deferred loading is only a default here; a jqueryload option parsed afterwards can
            // still change it.
            if (isSPFx)
                jQueryDeferredLoad = true;
            // The jquery option can replace this source, and the value "none" skips jQuery
            // registration.
            string jQuerySource = "https://ajax.aspnetcdn.com/ajax/jQuery/jquery-1.10.2.js";
            // Turned off by https set to anything other than "1", which rewrites "https" to "http"
            // in the jQuery source.
            bool useSSL = true;
            String arrowsTop = "";
            String arrows = "";

            //override methods from personalization
            String AEOptions = _Options;
            // Query-string options replace the personalized ones completely, and only on tile
            // pages.
            bool queryOptions = isTile && (System.Web.HttpContext.Current.Request.QueryString["options"] != null);
            if (queryOptions)
                AEOptions = System.Web.HttpContext.Current.Request.QueryString["options"];

            // An empty option string gives one empty pair, which matches no case but is still
            // logged.
            foreach (string optionPair in AEOptions.Split('|'))
            {
                string optionName = optionPair;
                string optionValue = "";
                // Only the first '=' splits, so "css=.x{a:b}" gives name "css" and value
                // ".x{a:b}"; a pair without '=' or starting with '=' keeps the whole text as its
                // name and an empty value.
                int p = optionName.IndexOf("=");
                if (p > 0)
                {
                    optionValue = optionName.Substring(p + 1);
                    optionName = optionName.Substring(0, p);
                }
                //options from the query string may not write script, markup or styles into the page
                if (queryOptions && Array.IndexOf(new string[] { "jquery", "jquerytoken", "css", "popupwidth", "popupheight", "imagewidth", "imageheight", "leftarrow", "rightarrow", "top", "owloptions" }, optionName.ToLower()) >= 0)
                    continue;
                // Names are matched case-insensitively and unknown names are ignored. Flag options
                // are true only for exactly "1", except dialogpopup, which disables the dialog
                // only for exactly "0".
                switch (optionName.ToLower())
                {

                    case "jquery":
                        jQuerySource = optionValue;
                        break;
                    case "jquerytoken":
                        jQueryToken = optionValue;
                        break;
                    case "jqueryload":
                        jQueryDeferredLoad = (optionValue == "1");
                        break;
                    case "https":
                        useSSL = (optionValue == "1");
                        break;
                    case "css":
                        cssStyle = optionValue;
                        break;
                    case "dialogpopup":
                        noDialogPopup = (optionValue == "0");
                        break;
                    case "imagewidth":
                        imageWidth = optionValue;
                        break;
                    case "imageheight":
                        imageHeight = optionValue;
                        break;
                    case "linkprefix":
                        linkPrefix = (optionValue == "1");
                        break;
                    case "popupwidth":
                        popupWidth = optionValue;
                        break;
                    case "popupheight":
                        popupHeight = optionValue;
                        break;
                    case "leftarrow":
                        arrowLeft = optionValue;
                        break;
                    case "rightarrow":
                        arrowRight = optionValue;
                        break;
                    case "arrows":
                        arrows = optionValue;
                        break;
                    case "top":
                        arrowsTop = optionValue;
                        break;
                    case "caml":
                        customCaml = optionValue;
                        break;
                    case "attachments":
                        attachmentColumn = optionValue;
                        break;
                    case "owloptions":
                        owlOptions = optionValue;
                        break;
                    case "trace":
                        trace = (optionValue == "1");
                        break;
                }
                // Every pair, known or not, is HTML-encoded into the trace log.
                dmp = dmp + "<li>Option " + SPHttpUtility.HtmlEncode(optionName) + "=" + SPHttpUtility.HtmlEncode(optionValue);
            }

            //For SP2010 platform check use SPFarm.Local.BuildVersion.Major = 14 and for SP2013 use SPFarm.Local.BuildVersion.Major = 15
            //See https://msdn.microsoft.com/en-us/library/microsoft.sharepoint.administration.spserver.aspx 
            SPVersion = SPFarm.Local.BuildVersion.Major;
            // The build number is needed by the SP 2019 branch of the license check in
            // RenderContents.
            SPBuild = SPFarm.Local.BuildVersion.Build;

            if (trace)
                dmp = dmp + "<li>Version=" + version + "<li>SP Version=" + SPVersion + "|Build=" + SPBuild;
            // SharePoint 2013 and later serve layouts files from the "15" folder.
            if (SPVersion >= 15)
                imagePath = "/_layouts/15/images/AEListRotatorWebpart/";

            if (trace)
                dmp = dmp + "<li>Current Locale=" + System.Globalization.CultureInfo.CurrentUICulture.LCID + "|" + System.Globalization.CultureInfo.CurrentUICulture.Name;

            // The effective flag is also needed below to choose the default arrow offset.
            showBulletMenu = _ShowBulletMenu;
            if (System.Web.HttpContext.Current.Request.QueryString["bullets"] == "1")
                showBulletMenu = true;

            // The effective value is read for each string field in RenderContents.
            suppressHtml = _SuppressHtml;
            if (System.Web.HttpContext.Current.Request.QueryString["html"] == "1")
                suppressHtml = false;

            // Any non-empty arrows value replaces the text arrows with image tags, whose
            // double-quoted attributes fit inside the single-quoted navText strings. Only "inside"
            // also positions them.
            if (!string.IsNullOrEmpty(arrows))
            {
                arrowLeft = "<img src=\"" + imagePath + "leftarrow.png\">";
                arrowRight = "<img src=\"" + imagePath + "ritearrow.png\">";
                // Example: arrows=inside with no top option and dots off gives top:40% on both
                // arrows; with dots on it gives 35%.
                if (arrows == "inside")
                {
                    if (string.IsNullOrEmpty(arrowsTop))
                    {
                        if (showBulletMenu)
                            arrowsTop = "35";
                        else
                            arrowsTop = "40";
                    }
                    cssStyle = cssStyle + " .owl-prev {position:absolute;top:" + arrowsTop + "%;left:4px;background-color:transparent !important} .owl-next {position:absolute;top:" + arrowsTop + "%;right:9px;background-color:transparent !important}";
                }
            }

            // Both stylesheets are needed by the carousel markup written in RenderContents.
            CssRegistration.Register(imagePath + "owl.carousel.min.css");
            CssRegistration.Register(imagePath + "owl.theme.default.min.css");
            // Adds these classes to the web part's outer element.
            this.CssClass = "AELR AEWebpart";

            {
                if (jQuerySource != "none")
                {
                    // Registration is keyed by the source URL, so several instances on one page
                    // emit a single script tag.
                    if (!this.Page.ClientScript.IsClientScriptBlockRegistered(jQuerySource))
                    {
                        // The check runs on the URL before it is rewritten, so the key stays the
                        // configured URL.
                        if (!useSSL)
                            jQuerySource = jQuerySource.Replace("https", "http");
                        String jQueryScript = string.Format("<script language='javascript' src='{0}'></script>", jQuerySource);
                        Page.ClientScript.RegisterClientScriptBlock(this.GetType(), jQuerySource, jQueryScript);
                    }
                }
                {
                    //image slider is based on OWL Carousel
                    if (!jQueryDeferredLoad)
                    {
                        string loadScriptFile = imagePath + "owl.carousel.min.js";
                        if (!this.Page.ClientScript.IsClientScriptBlockRegistered(loadScriptFile))
                        {
                            String loadScript = string.Format("<script language='javascript' src='{0}'></script>", loadScriptFile);
                            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), loadScriptFile, loadScript);
                        }
                    }

                    // Only the left arrow is checked; Font Awesome CSS is registered when it
                    // contains a "fa fa-" class.
                    if (arrowLeft.Contains("fa fa-"))
                        CssRegistration.Register("//maxcdn.bootstrapcdn.com/font-awesome/4.7.0/css/font-awesome.min.css");

                }
            }
        }

        /// <summary>
        /// Stores a first-use date the first time the part runs with no license in web.config, so
        /// the evaluation period in RenderContents has a start date.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            // SPFx-hosted requests never record the date, so in that host an unset date is treated
            // as an expired evaluation.
            if (isDisabled || isSPFx)
                return;

            // The same appSettings key is checked again in RenderContents as a license source.
            string licenseKeyWeb = System.Configuration.ConfigurationSettings.AppSettings.Get("AELR");
            if ((InstallDate == DateTime.MinValue) && string.IsNullOrEmpty(licenseKeyWeb))
            {
                try
                {
                    bool isEditable = false;
                    // A WebPartManager being present is taken as the sign that the changed
                    // property can be persisted.
                    System.Web.UI.WebControls.WebParts.WebPartManager wpm = System.Web.UI.WebControls.WebParts.WebPartManager.GetCurrentWebPartManager(this.Page);
                    isEditable = (wpm != null);
                    InstallDate = DateTime.Now;
                    if (isEditable) SetPersonalizationDirty();//This ensures the value InstallDate value is saved!
                }
                catch (Exception err)
                {
                    // The message stays visible only if RenderContents later appends to outputHtml
                    // rather than overwriting it.
                    outputHtml = outputHtml + "Web Part Manager:" + err.Message;
                }
            }
        }


        /// <summary>
        /// main function
        /// </summary>
        /// <param name="writer">result stream</param>
        protected override void RenderContents(System.Web.UI.HtmlTextWriter writer)
        {
            // Writes everything for this instance: license text, error messages, carousel markup,
            // scripts, styles and trace. Outputs written straight to the writer come before
            // outputHtml, which is written last.
            if (isDisabled) { return; }

            //Prepare unique ID for this instance of web part 
            string classId = "AELR" + this.ID;

            //Write LICENSING Code
            string licenseError = "";
            // Stays 0 unless a valid key or a running evaluation is found; 0 triggers the
            // evaluation notice.
            int evaluation = 0;
            // Key sources in order: the property, the AELR and AEWB appSettings, the license file,
            // then the lk query parameter on tile pages.
            String strKey = _LicenseKey;
            if (string.IsNullOrEmpty(strKey))
                strKey = System.Configuration.ConfigurationSettings.AppSettings.Get("AELR");
            if (string.IsNullOrEmpty(strKey))
                strKey = System.Configuration.ConfigurationSettings.AppSettings.Get("AEWB"); //legacy support as this was the same key for AELR and AEWP web parts
            if (string.IsNullOrEmpty(strKey))
            {
                try
                {
                    // The layouts folder is mapped to a physical path and its last segment dropped
                    // to reach the sibling Features folder.
                    string folder = "~\\_layouts";
                    if (SPVersion >= 15)
                        folder = "~\\_layouts\\15";
                    string FeatureFolder = System.Web.HttpContext.Current.Server.MapPath(folder);
                    if (trace)
                        dmp = dmp + "<br>Feature Folder=" + FeatureFolder;
                    // Example: if MapPath returns A\B\LAYOUTS, the file is read from
                    // A\B\Features\AEListRotatorWebpart\License.txt.
                    int k = FeatureFolder.LastIndexOf("\\");
                    string licenseFilePath = FeatureFolder.Substring(0, k) + @"\Features\AEListRotatorWebpart\License.txt";
                    StreamReader file1 = new StreamReader(licenseFilePath);
                    // The whole file becomes the key; surrounding whitespace on the numeric
                    // segments is tolerated by Int32.Parse.
                    strKey = file1.ReadToEnd();
                    file1.Close();
                }
                catch (Exception err)
                {
                    // A missing or unreadable file is not an error by itself; it only leaves the
                    // key empty and is logged when tracing.
                    if (trace)
                        dmp = dmp + "<br>License File Read Error:" + err.Message;
                }
            }
            if (String.IsNullOrEmpty(strKey) && isTile) //passed in as parameter in SharePoint tile page
                strKey = System.Web.HttpContext.Current.Request.QueryString["lk"];

            // Without a key, non-tile pages get a 30-day evaluation counted from InstallDate; tile
            // pages get neither an error nor evaluation status.
            if (String.IsNullOrEmpty(strKey))
            {
                //If install date is less than 30 days ago then the evaluation is still valid
                if (!isTile)
                {
                    // An InstallDate still at MinValue yields a huge delta, so the evaluation is
                    // reported as expired.
                    TimeSpan delta = DateTime.Now - this._InstallDate;
                    if (delta.Days > 30)
                        licenseError = "30 day Evaluation period has expired on " + this._InstallDate + "!";
                    else
                    {
                        // Example: installed 10 days ago gives delta.Days 10, so 20 days are left
                        // and evaluation becomes non-zero.
                        evaluation = 4;
                        licenseInfo = "30 day Evaluation period: " + (30 - delta.Days) + " days left";
                    }
                }

            }
            else
            {
                try
                {
                    // Starting from an error means any path that does not reach the success branch
                    // reports the key as invalid.
                    licenseInfo = "";
                    licenseError = "Invalid License Key";
                    // The key is split on '-' into at least six segments; too few or a non-numeric
                    // segment throws, and the catch below reports a key error.
                    String[] licenseCode = strKey.Split('-');
                    // Since && binds tighter than ||, an AEWB prefix is accepted whatever its
                    // second segment holds.
                    if (licenseCode[0] == "AELR" && licenseCode[1] == "3" || licenseCode[0] == "AEWB") //AEWB here is legacy for AEListViewer+AEListRotator
                    {
                        // This local "version" hides the class constant of the same name for the
                        // rest of the block.
                        int site = Int32.Parse(licenseCode[2]);
                        int version = Int32.Parse(licenseCode[3]);
                        int days = Int32.Parse(licenseCode[4]);
                        // On major version 16, keys whose version segment is below build-specific
                        // thresholds are rejected unless the days segment is 11.
                        if ((SPVersion == 16) && ((SPBuild > 10000) && (version < 28130) && (days != 11)))
                        {
                            licenseError = "No valid SP 2019 License Key";
                        }
                        else if ((SPVersion == 16) && (version < 27254) && (days != 11))
                        {
                            licenseError = "No valid SP 2016 License Key";
                        }
                        else
                        {
                            // The checksum folds in the third and fourth characters of the prefix
                            // as offsets from '@', adds the numeric segments, and compares the
                            // result with the sixth segment; AEWB keys use a shorter sum.
                            int domain = (licenseCode[0][2] - 64) * 1000 + (licenseCode[0][3] - 64);
                            int digits = (site + version + days + domain) % 999;
                            if (licenseCode[0] == "AEWB")
                                digits = (site + version) % 99;
                            if (digits == Int32.Parse(licenseCode[5]))
                            {
                                DateTime defaultDay = new DateTime(1951, 10, 17);
                                TimeSpan delta = DateTime.Now - defaultDay;
                                int daysDelta = delta.Days;
                                // The version segment also acts as an expiry: the key stays valid
                                // while the days elapsed since a fixed date do not exceed it.
                                if (daysDelta <= version)
                                {
                                    licenseError = "";
                                    evaluation = 4;
                                    // A days segment of 11 marks an evaluation copy, reported with
                                    // the days remaining until expiry.
                                    if (days == 11)
                                        licenseInfo = "Evaluation copy:" + (version - daysDelta) + " days left";
                                }
                                else
                                {
                                    licenseError = "Trial License has expired!";
                                }
                            }

                        }
                    }

                }
                catch { licenseError = "<br>License Key Error"; }
            }
            // The notice is appended to licenseError, which is written after the styles; tile
            // pages get their own notice at the end instead.
            if (evaluation==0 && !isTile)
                licenseError = licenseError + "<br><b><a href='http://www.vendor.example/apps/page.asp?Q=5796'><font color=#cc0000>Evaluation Version</font></a></b> (&copy; 2025 <a href='http://www.vendor.example'>EXAMPLE VENDOR</a>)";
            //Finished LICENSE Code

            SPSite thisSite = SPContext.Current.Site;
            SPWeb thisSPWeb = null;
            String spName = _SiteName;
            // A non-null site parameter, even an empty one, replaces the personalized site name.
            if (System.Web.HttpContext.Current.Request.QueryString["site"] != null)
                spName = System.Web.HttpContext.Current.Request.QueryString["site"];  //override method from querystring

            int itemCounter = 0;
            bool listFailed = false;
            try
            {
                // Only a web opened here is disposed in the finally block; the context web is left
                // alone.
                if (!String.IsNullOrEmpty(spName))
                {
                    thisSPWeb = thisSite.OpenWeb(spName);
                }
                else
                {
                    thisSPWeb = SPContext.Current.Web;
                }

                String spListName = _ListName;
                if (System.Web.HttpContext.Current.Request.QueryString["list"] != null) //override list name from querystring
                    spListName = System.Web.HttpContext.Current.Request.QueryString["list"];


                //Get List Items depending on Web Part Parameters
                if (!String.IsNullOrEmpty(spListName))
                {
                    String itemsHtml = "";
                    String detailLinkHtml = "";

                    SPListItemCollection items = null;
                    try
                    {
                    if (trace) dmp = dmp + "<li>List=" + SPHttpUtility.HtmlEncode(spListName);
                    // A missing list throws here and is caught below, which replaces the output
                    // with the error and suppresses the script.
                    SPList spList = thisSPWeb.Lists[spListName];
                    int spListType = (int)(spList.BaseTemplate);
                    if (trace) dmp = dmp + "<li>List Type=" + spListType;
                    if (trace) dmp = dmp + "<li>List URL=" + spList.DefaultViewUrl;
                    // Without view permission the method returns without writing anything, unless
                    // the page is SPFx-hosted or tracing is on.
                    bool permits = spList.DoesUserHavePermissions(SPBasePermissions.ViewListItems);
                    if (trace) dmp = dmp + "<li>View Permission=" + permits;
                    if (!permits && !isSPFx && !trace)  //in SPFx the user permissions is not claimed here but in SPFx code
                        return;


                        String spListView = _ViewName;
                        if (System.Web.HttpContext.Current.Request.QueryString["view"] != null) //override view from querystring
                            spListView = System.Web.HttpContext.Current.Request.QueryString["view"];

                        // Item source precedence: the named view, then the custom CAML, then all
                        // list items.
                        if (!String.IsNullOrEmpty(spListView))
                        { //If a view name is given, use it

                            try
                            {
                                if (trace) dmp = dmp + "<li>View=" + SPHttpUtility.HtmlEncode(spListView);
                                SPView spView = spList.Views[spListView];
                                items = spList.GetItems(spView);
                            }
                            catch
                            {
                                // Returning here skips the carousel script, but the finally block
                                // still disposes an opened web.
                                writer.Write("Sharepoint View not found: " + SPHttpUtility.HtmlEncode(spListView));
                                return;
                            }

                        }
                        else if (!String.IsNullOrEmpty(customCaml))
                        {
                            //query List optionally based on CAML defined in options
                            SPQuery query = new SPQuery();
                            // Tokens are filled unpadded, for example month 3 becomes "3"; the
                            // field itself is overwritten, so the replaced text persists on this
                            // instance.
                            if (customCaml.Contains("{month}"))
                                customCaml = customCaml.Replace("{month}", DateTime.Today.Month.ToString());
                            if (customCaml.Contains("{day}"))
                                customCaml = customCaml.Replace("{day}", DateTime.Today.Day.ToString());
                            // Only the condition comes from the option; this wrapper supplies the
                            // Where element.
                            query.Query = "<Where>" + customCaml + "</Where>";
                            if (trace) dmp = dmp + "<li>Custom CAML=" + customCaml.Replace("<", "[").Replace(">", "]");
                            items = spList.GetItems(query);
                        }
                        else
                        {
                            items = spList.Items;
                        }



                        //Now build the result string...
                        String PopupField = "";

                        // In SPFx the detail link is suppressed, though [onclick] in the template
                        // can still build link markup.
                        String DetailLink = _DetailLink;
                        if (isSPFx)
                            DetailLink = "";
                        String DetailLinkField = "";
                        String DetailLinkURL = thisSPWeb.Url + "/" + spList.Forms[PAGETYPE.PAGE_DISPLAYFORM].Url + "?ID=[id]";
                        // Encoding '&' as %26 keeps the tile page's whole query inside the single
                        // Source parameter.
                        if (isTile)
                            DetailLinkURL += "&Source=" + System.Web.HttpContext.Current.Request.Url.PathAndQuery.Replace("&", "%26");

                        String Template = _Template;
                        if (System.Web.HttpContext.Current.Request.QueryString["template"] != null) //override template from querystring
                            Template = SPHttpUtility.HtmlEncode(System.Web.HttpContext.Current.Request.QueryString["template"]);
                        if (trace && (!String.IsNullOrEmpty(Template)))
                            dmp = dmp + "<li>Template=" + Template.Replace("<", "[").Replace(">", "]");

                        String linkOnClick = "";
                        // Link markup is built once here and copied into each item with its [id],
                        // [popup] and [detailURL] tokens filled later.
                        if ((!String.IsNullOrEmpty(DetailLink)) || (Template.Contains("[onclick]")))
                        {
                            // Example: "More=Body" gives link text "More" and popup field "Body";
                            // "More={Link}" instead takes the URL from field Link and clears the
                            // popup field.
                            int p = DetailLink.IndexOf("=");
                            if (p > 0)
                            {
                                PopupField = DetailLink.Substring(p + 1);
                                DetailLink = DetailLink.Substring(0, p);
                                if (PopupField.StartsWith("{"))
                                {
                                    // This strips the first and last characters, so the closing
                                    // brace is expected to be last.
                                    DetailLinkField = PopupField.Substring(1, PopupField.Length - 2);
                                    if (trace) dmp = dmp + "<li>DetailLinkField=" + DetailLinkField;
                                    PopupField = "";
                                } //if of form {Title} then field is added later in detail section
                            }
                            detailLinkHtml = "<p class=AELRdetaillink align=right style='margin-top:0px'>";
                            if (linkPrefix) detailLinkHtml = detailLinkHtml + "&raquo;&nbsp;";
                            // This local hides the property of the same name; the query string can
                            // only turn it on.
                            bool LinkTarget = _LinkTarget; //commandLine option overrides personalization
                            if (System.Web.HttpContext.Current.Request.QueryString["target"] == "newtab") //override method from querystring
                                LinkTarget = true;
                            // Three link kinds: a popup showing the field content, a new target,
                            // or the same window.
                            if (!String.IsNullOrEmpty(PopupField))
                            { //open popup dialog for the data in the target field
                                detailLinkHtml = detailLinkHtml + "<a style='color:inherit' class=AELRdetails onclick=\"javascript:openAELRDetailsDialog('[popup]');\" href='#'";
                            }
                            else if (LinkTarget)
                            {
                                // The modal dialog is used on SharePoint 2010 and later, outside
                                // tile pages, unless dialogpopup=0.
                                if ((SPVersion > 12) && !noDialogPopup && !isTile)
                                {
                                    //sp2010+ and not tile then open new modal dialog
                                    linkOnClick = "onclick=\"javascript:function tdql1(){SP.UI.ModalDialog.showModalDialog({url:'[detailURL]', title:'Details'})}tdql1();\"";
                                    detailLinkHtml = detailLinkHtml + "<a style='color:inherit' class=AELRdetails " + linkOnClick + " href='#'";
                                }
                                else //open new browser window
                                    detailLinkHtml = detailLinkHtml + "<a style='color:inherit' class=AELRdetails href=\"[detailURL]\" target=_blank";
                            }
                            else//open in same window
                                detailLinkHtml = detailLinkHtml + "<a style='color:inherit' class=AELRdetails href=\"[detailURL]\"";
                            // The link text is inserted as is, so markup in DetailLink is kept.
                            detailLinkHtml = detailLinkHtml + ">" + DetailLink + "</a></p>";
                        }

                        //Loop thru the result set
                        foreach (SPListItem item in items)
                        {
                            if (trace) dmp = dmp + "<hr><b>" + item.ID + "</b>";

                            if (!String.IsNullOrEmpty(Template))
                            {
                                String thisTemplate = Template;
                                String popupContent = "";

                                // Each list field is checked for its placeholders in the template,
                                // and matching ones are replaced with the item's formatted value.
                                foreach (SPField f in spList.Fields)
                                {
                                    try
                                    {
                                        //request displayname
                                        bool verbose = (thisTemplate.Contains("{" + f.Title + "/verbose}"));
                                        bool dotdate = (thisTemplate.Contains("{" + f.Title + "/date}"));
                                        bool moreless = (thisTemplate.Contains("{" + f.Title + "/more"));
                                        bool original = (thisTemplate.Contains("{" + f.Title + "}"));
                                        if (((!String.IsNullOrEmpty(DetailLinkField)) && (f.Title == DetailLinkField)) || (f.Title == PopupField)) original = true;
                                        bool internalName = false;
                                        // Falls back to the internal name when the title form is
                                        // absent; internalName stays true even if that form is
                                        // absent too.
                                        if (!original)
                                        {
                                            original = (thisTemplate.Contains("{" + f.InternalName + "}"));
                                            internalName = true;
                                        }
                                        if (original || verbose || moreless || dotdate)
                                        {
                                            if (trace) dmp = dmp + "<li><b>" + f.InternalName + "|" + f.Title + "</b>|" + f.FieldValueType;
                                            String val = "";//default blank if empty
                                            // A null value becomes an empty string, so unset
                                            // fields replace their placeholder with nothing.
                                            if (item[f.InternalName] != null)
                                                val = item[f.InternalName].ToString();
                                            // Dates are parsed from the value's string form, and
                                            // the output follows the current culture's date and
                                            // time formats.
                                            if ((item.Fields.GetField(f.Title).Type == SPFieldType.DateTime) && (val != ""))
                                            {
                                                DateTime dt = DateTime.Parse(val);
                                                if (verbose)
                                                {
                                                    // Server time is converted to the web's regional
                                                    // time zone before the relative text is computed.
                                                    DateTime date = SPUtility.GetServerNow(thisSPWeb);
                                                    DateTime now = thisSPWeb.RegionalSettings.TimeZone.UTCToLocalTime(date);
                                                    if (trace) dmp = dmp + "<br>Date=" + dt.ToString() + "|" + DateTime.Now.ToString() + "|utcdate=" + now;
                                                    val = SPUtility.TimeDeltaAsString(dt, now);
                                                    if (val == "No Date")
                                                        val = "Today";
                                                }
                                                else if (dotdate)
                                                {
                                                    val = dt.ToShortDateString();
                                                }
                                                else
                                                    val = dt.ToShortDateString() + " " + dt.ToShortTimeString();
                                            }
                                            else if (f.Title == attachmentColumn) //format the result to whatever display field you want
                                            {
                                                val = "";
                                                // The cast expects the attachment field to hold a
                                                // boolean.
                                                if ((bool)item[attachmentColumn])
                                                {
                                                    foreach (String attachmentName in item.Attachments)
                                                    {
                                                        if (trace) dmp = dmp + "<br>Attachment=" + item.Attachments.UrlPrefix + attachmentName;
                                                        string lowerCaseName = attachmentName.ToLower();
                                                        // Only the first attachment with an image extension
                                                        // is used; the height option wins over width, and
                                                        // with neither the image is capped at the slide
                                                        // width.
                                                        if ((lowerCaseName.EndsWith(".gif")) || (lowerCaseName.EndsWith(".jpg")) || (lowerCaseName.EndsWith(".png")) || (lowerCaseName.EndsWith(".jpeg")))
                                                        {
                                                            if (!String.IsNullOrEmpty(imageHeight))
                                                            {
                                                                val = "<img class=AELRimage src=\"" + item.Attachments.UrlPrefix + attachmentName + "\" height=" + imageHeight + " style='width:initial'>";
                                                                break;
                                                            }
                                                            else if (!String.IsNullOrEmpty(imageWidth))
                                                            {
                                                                val = "<img class=AELRimage src=\"" + item.Attachments.UrlPrefix + attachmentName + "\" width=" + imageWidth + ">";
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                val = "<img class=AELRimage src=\"" + item.Attachments.UrlPrefix + attachmentName + "\" style='max-width:100%'>";
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                //Process URLs
                                                if (val.StartsWith("http:") || (val.StartsWith("https:") && val.Contains(",")))
                                                {
                                                    //URL
                                                    if (trace) dmp = dmp + "*** URL ***";
                                                    string szTip = val;
                                                    int p = val.IndexOf(",");
                                                    if (p >= 0)
                                                    {
                                                        // The description keeps any leading space after the
                                                        // comma; replacing [tip] fills every occurrence at
                                                        // once, so later URL fields find none left.
                                                        szTip = val.Substring(p + 1);
                                                        val = val.Substring(0, p);
                                                        thisTemplate = thisTemplate.Replace("[tip]", szTip);
                                                    }
                                                }
                                                // Lookup values of the form "5;#Sales" become
                                                // "Sales"; with several values only the first id
                                                // prefix is removed.
                                                int n = val.IndexOf(";#");
                                                if (n > 0)
                                                {
                                                    val = val.Substring(n + 2);
                                                }
                                                // Text after the first '|' is dropped, so
                                                // "Label|abc" becomes "Label".
                                                n = val.IndexOf("|");
                                                if (n > 0)
                                                {
                                                    //lookup field
                                                    val = val.Substring(0, n);
                                                }
                                            }

                                            // This runs for every item before its link is
                                            // appended, so each link uses that item's value, or an
                                            // empty address when the field is empty.
                                            if ((!String.IsNullOrEmpty(DetailLinkField)) && (f.Title == DetailLinkField))
                                            {
                                                DetailLinkURL = val;
                                            }
                                            if (trace && f.InternalName.ToString() == "Title")
                                                dmp = dmp + "=" + val;
                                            val = val.Replace(System.Environment.NewLine, "<br/>");//Single line text may contain CR due to List Views
                                            // The popup content is captured before tag stripping,
                                            // so it keeps its HTML.
                                            if (f.Title == PopupField)
                                            {
                                                popupContent = val;
                                            }
                                            // Stripping runs after newlines became <br/>, so
                                            // stripped string fields lose their line breaks as
                                            // well.
                                            if (suppressHtml && f.FieldValueType != null && f.FieldValueType.ToString() == "System.String")
                                            {
                                                val = System.Text.RegularExpressions.Regex.Replace(val, "<[^>]*>", string.Empty);
                                            }
                                            // Only one placeholder form is replaced per field and
                                            // item, in this order: verbose, date, more, internal
                                            // name, title.
                                            if (verbose)
                                            { //request datetime delta value
                                                thisTemplate = thisTemplate.Replace("{" + f.Title + "/verbose}", val);
                                            }
                                            else if (dotdate)
                                            { //request shortdatestring
                                                thisTemplate = thisTemplate.Replace("{" + f.Title + "/date}", val);
                                            }
                                            else if (moreless)
                                            {
                                                if (trace) dmp = dmp + "<br>more=";
                                                int i = thisTemplate.IndexOf("{" + f.Title + "/more");
                                                int j = thisTemplate.IndexOf("}", i + 1);
                                                // Example: "{Body/more:5;...}" at index 0 with "}"
                                                // at 16 gives spec ":5;..." from offset 10 with
                                                // length 6.
                                                string spec = thisTemplate.Substring(i + 6 + f.Title.Length, j - i - f.Title.Length - 6); //Example spec could be=":10;...Click for more" for short result
                                                if (trace) dmp = dmp + spec;
                                                String moreText = spec;
                                                String ellipsis = "...";
                                                i = spec.IndexOf(";");
                                                // Text after the first ';' becomes the ellipsis;
                                                // without ';' the default "..." is used.
                                                if (i > 0)
                                                {
                                                    ellipsis = spec.Substring(i + 1);
                                                    moreText = spec.Substring(0, i);
                                                }
                                                int wordCount = 10; //default is 10 words + can be set in parameter if word count follows a ":"
                                                if (moreText.StartsWith(":"))
                                                {
                                                    // A count that fails to parse becomes 0, which turns
                                                    // truncation off.
                                                    Int32.TryParse(moreText.Substring(1), out wordCount);
                                                    if (trace) dmp = dmp + "=" + wordCount;
                                                }
                                                if (wordCount > 0)
                                                {
                                                    // Literal <br> tags are swapped for a marker so they
                                                    // survive tag removal and are restored after
                                                    // truncation.
                                                    string plainText = val.Replace("<br>", "¦");
                                                    plainText = System.Text.RegularExpressions.Regex.Replace(plainText, "<[^>]*>", string.Empty);
                                                    string[] words = plainText.Split(' ');
                                                    // Words are split on single spaces; values with no
                                                    // more words than the count are left unchanged, tags
                                                    // included.
                                                    if (words.Length > wordCount)
                                                    {
                                                        val = "";
                                                        for (int k = 0; k < wordCount; k++)
                                                        {
                                                            val = val + words[k];
                                                            if (k < wordCount - 1) val = val + " ";
                                                        }
                                                        val = val.Replace("¦", "<br>");
                                                        val += ellipsis;
                                                    }
                                                }
                                                // The spec is part of the placeholder text, so the
                                                // whole token including options is replaced.
                                                thisTemplate = thisTemplate.Replace("{" + f.Title + "/more" + spec + "}", val);

                                            }
                                            else if (internalName)
                                            {
                                                thisTemplate = thisTemplate.Replace("{" + f.InternalName + "}", val);
                                            }
                                            else
                                            {
                                                //original
                                                thisTemplate = thisTemplate.Replace("{" + f.Title + "}", val);

                                            }
                                        }
                                    }
                                    catch (Exception err)
                                    {
                                        // Field errors go straight to the writer, so they appear
                                        // before the carousel markup, which is written last.
                                        writer.Write("Field error '" + f.Title + "': " + err.Message + "<br>");
                                        dmp = dmp + "<li>" + err.StackTrace;
                                    }
                                } //foreach (SPField f in spList.Fields) {

                                // The per-item link is appended after the template, with the popup
                                // content or the item's detail address filled in.
                                if (!String.IsNullOrEmpty(DetailLink))
                                {
                                    if (!String.IsNullOrEmpty(PopupField))
                                    {
                                        //escape single quotes in the popup content
                                        popupContent = popupContent.Replace("</p><br/>", "</p>"); //textarea emits these at the end of a line
                                        popupContent = popupContent.Replace("'", "&acute;"); //this is move secure than "\\x27"
                                        popupContent = popupContent.Replace("\"", "&quot;"); // escape character double quote 
                                        // The content is placed in a single-quoted JavaScript
                                        // string inside a double-quoted onclick attribute, hence
                                        // the quote escaping above.
                                        thisTemplate = thisTemplate + detailLinkHtml.Replace("[popup]", popupContent).Replace("[id]", item.ID.ToString());
                                    }
                                    else
                                    {
                                        thisTemplate = thisTemplate + detailLinkHtml.Replace("[id]", item.ID.ToString()).Replace("[detailURL]", DetailLinkURL.Replace("[id]", item.ID.ToString()));
                                    }
                                }
                                // Template tokens are filled even when no detail link is shown, so
                                // templates can build their own links.
                                thisTemplate = thisTemplate.Replace("[onclick]", linkOnClick);
                                thisTemplate = thisTemplate.Replace("[detailURL]", DetailLinkURL.Replace("[id]", item.ID.ToString()));
                                // The per-instance class lets this instance's item style rule
                                // target only its own slides.
                                itemsHtml = itemsHtml + "<div class=AELRitem" + this.ID + ">" + thisTemplate + "</div>";
                            }//if (_Template != "") {

                            ++itemCounter;
                        }// foreach (SPListItem item in items) {
                        // An empty list writes the message directly; the carousel script is still
                        // emitted, but there are no slides.
                        if (itemCounter == 0)
                        {
                            writer.Write("The specified Sharepoint List is empty!");
                            // In SPFx, a user without permission reaching here has the hosting
                            // frame element, named AEWP_ plus the ifr value, hidden on load.
                            if (isSPFx && !permits && !trace)
                            {
                                //if user doesnt have access and clientside code didn’t detect inaccessible gallery then just hide
                                String spfxFrameId = System.Web.HttpContext.Current.Request.QueryString["ifr"];
                                String inject = "<script type=\"text/javascript\">\n";
                                inject = inject + "window.onload=function() {window.parent.document.getElementById('AEWP_" + SPHttpUtility.EcmaScriptStringLiteralEncode(spfxFrameId) + "').style.display='none'};";
                                inject = inject + "</script>\n";
                                writer.Write(inject);
                                return;
                            }
                        }
                        else
                        {
                            // The style precedence is personalized value, then webpartstyle from
                            // the query string; bgc then appends a background.
                            String webpartStyle = _WebpartStyle;
                            if (isSPFx) webpartStyle = webpartStyle.Replace("320px", "100%");
                            if (System.Web.HttpContext.Current.Request.QueryString["webpartstyle"] != null) //override method from querystring
                                webpartStyle = System.Web.HttpContext.Current.Request.QueryString["webpartstyle"];
                            if (System.Web.HttpContext.Current.Request.QueryString["bgc"] != null) //override method from querystring
                                webpartStyle = webpartStyle + ";background:" + System.Web.HttpContext.Current.Request.QueryString["bgc"];

                            // The inner div carries the instance class that the init script
                            // selects, and its child divs become the slides.
                            outputHtml = outputHtml + "<div class=AELRcontainer style='" + SPHttpUtility.HtmlEncode(webpartStyle) + "'>" +
                                "<div class='" + classId + " owl-carousel owl-theme'>" +
                                itemsHtml + "</div></div>";

                        }
                    }
                    catch (Exception err)
                    {
                        outputHtml = "Error:" + err.Message;
                        dmp = dmp + "<li>" + err.Message + "<br>" + err.StackTrace;
                        listFailed = true;
                    }

                }
                else
                {
                    outputHtml = "Please define a Sharepoint List!";
                }

                // The script and styles are emitted whenever the list did not throw, including
                // when no list name was given.
                if (!listFailed)
                {
                    // The inline plugin script must precede the init script so owlCarousel exists
                    // when it runs.
                    if (jQueryDeferredLoad)
                        writer.Write("<script language='javascript' src='" + imagePath + "owl.carousel.min.js'></script>");

                    String retScript = "";
                    retScript += "<script type='text/javascript'>\n";
                    retScript += "$(document).ready(function() {\n";
                    retScript += " var owl = $('." + classId + "');\n";
                    retScript += " owl.owlCarousel({\n";
                    retScript += "   items: 1,\n";
                    retScript += "   margin: 10,\n";
                    retScript += "   singleItem:true,\n";

                    // The option text must be valid object-literal members; "smartSpeed: 500"
                    // becomes "   smartSpeed: 500,".
                    if (!string.IsNullOrEmpty(owlOptions))
                        retScript += "   " + owlOptions + ",\n";
                    bool buttons = _ShowButtons;
                    if (System.Web.HttpContext.Current.Request.QueryString["buttons"] == "0") //override method from querystring
                        buttons = false;
                    if (buttons)
                        retScript += "   nav: true,\n";
                    else
                        retScript += "   nav: false,\n";
                    if (showBulletMenu)
                        retScript += "   dots: true,\n";
                    else
                        retScript += "   dots: false,\n";
                    // Looping is turned off for a single slide.
                    if (itemCounter == 1)
                        retScript += "   loop: false,\n";
                    else
                        retScript += "   loop: true,\n";
                    int speed = _Speed;
                    if (System.Web.HttpContext.Current.Request.QueryString["speed"] != null) //override method from querystring
                    {
                        // A speed value that does not parse falls back to the personalized speed.
                        if (!Int32.TryParse(System.Web.HttpContext.Current.Request.QueryString["speed"], out speed))
                            speed = _Speed;
                    }
                    if (speed > 0)
                    {
                        retScript += "   autoplay: true,\n";
                        // Example: speed 5 gives autoplayTimeout:5000 milliseconds.
                        retScript += "   autoplayTimeout:" + (speed * 1000) + ",\n";
                    }
                    else
                    {
                        retScript += "   autoplay: false,\n";
                    }
                    retScript += "   navText: ['" + arrowLeft + "','" + arrowRight + "']\n";
                    retScript += " })\n";
                    retScript += "})\n";
                    retScript += "</script>\n";

                    // The replacement runs before the dialog script is appended, so "$" inside
                    // SP.UI.$create_DialogOptions is unaffected.
                    if (jQueryToken != "$")
                        retScript = retScript.Replace("$", jQueryToken);

                    //to keep it simple the dialog creation is cotained in each and every webpart. As long as only few are use this is not a serious problem.
                    retScript += "<script type='text/javascript'>";
                    // Each instance defines this global function again, so the last definition on
                    // the page, including its popup sizes, applies to every instance.
                    retScript += "function openAELRDetailsDialog(s) {\r\n" +
                                 "                            var htmlElement = document.createElement('p');\r\n" +
                                 "                            var div = document.createElement('div');\r\n" +
                                 "                            div.innerHTML = s;\r\n" +
                                 "                            div.style.padding = '10px';\r\n" +
                                 "                            div.className = 'AEPopup';";
                    if (!string.IsNullOrEmpty(popupWidth))
                        retScript = retScript + " div.style.minWidth = '" + popupWidth + "px';";
                    if (!string.IsNullOrEmpty(popupHeight))
                        retScript = retScript + " div.style.minHeight = '" + popupHeight + "px';";
                    retScript += "   htmlElement.appendChild(div);\r\n" +
                                 "                            var options = SP.UI.$create_DialogOptions();\r\n" +
                                 "                            options.title = 'Details';\r\n" +
                                 "                            options.html = htmlElement;;\r\n" +
                                 "                            SP.UI.ModalDialog.showModalDialog(options) }";
                    retScript += "</script>";

                    writer.Write(retScript);

                    String itemStyle = _ItemStyle;
                    if (System.Web.HttpContext.Current.Request.QueryString["itemstyle"] != null) //override method from querystring
                        itemStyle = System.Web.HttpContext.Current.Request.QueryString["itemstyle"].Replace("<", "\\3c ");
                    // The rule is scoped to this instance's AELRitem class, so several carousels
                    // on one page keep separate item styles.
                    if (!string.IsNullOrEmpty(itemStyle))
                        cssStyle = cssStyle + " .AELRitem" + this.ID + " {" + itemStyle + "}";
                    //add custom css instructions from options
                    if (!string.IsNullOrEmpty(cssStyle))
                        writer.Write("<style>" + cssStyle + "</style>");

                    if (licenseError != "")
                    {
                        // License messages follow the styles and precede the carousel markup in
                        // the output.
                        writer.Write("<br>" + licenseError);
                    }
                }
            }
            catch (Exception err)
            {
                // Any exception outside the inner list try, including one from OpenWeb, replaces
                // the output with this message.
                outputHtml = "<br>Site not found:" + SPHttpUtility.HtmlEncode(spName) + "<br>" + SPHttpUtility.HtmlEncode(err.Message);
                dmp = dmp + "<li>" + err.StackTrace;
            }
            finally
            {
                // Only a web opened by name is disposed; when no name was given, the context web
                // is left alone.
                if (!String.IsNullOrEmpty(spName) && (thisSPWeb != null))
                    thisSPWeb.Dispose();
            }

            {
                if (System.Web.HttpContext.Current.Request.QueryString["ifr"] != null)
                {
                    String spfxFrameId = System.Web.HttpContext.Current.Request.QueryString["ifr"];
                    outputHtml += "<script type=\"text/javascript\">\n";
                    // Inside an SPFx frame, the parent's iframe element, named AEIF_ plus the ifr
                    // value, is sized to this control's scroll height once the page loads.
                    outputHtml = outputHtml + "window.onload=function() {window.parent.document.getElementById('AEIF_" + SPHttpUtility.EcmaScriptStringLiteralEncode(spfxFrameId) + "').height=document.getElementById('" + this.ClientID + "').scrollHeight};\n";
                    outputHtml += "</script>\n";
                }

                //+ Replaced UI element for Evaluation Version in Tile use
                writer.Write(outputHtml);
                // Tile pages without a valid key or running evaluation get this notice under the
                // carousel.
                if (isTile && (evaluation == 0))
                    writer.Write("<div style='clear:both;font-size:12px;line-height:17px;box-sizing:border-box;width:100%;margin-top:6px;background:#eee;padding:8px'><a href='http://www.vendor.example/apps/page.asp?Q=5898' target=_blank><font color=#c00>Evaluation Version</font></a><br>&copy; 2025 <a href='http://www.vendor.example' target=_blank>EXAMPLE VENDOR</a></div>");

                // The trace list is the final output and includes option, field, license and error
                // details.
                if (trace)
                    writer.Write("<ul style='font:8pt Consolas;color:black;background-color:#ffffcc;padding-left:1.5em'>" + dmp + "</ul>");
            }

        }

    }
}

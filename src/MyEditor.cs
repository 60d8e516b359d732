using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace AEListRotatorWebpart
	{
		/// <summary> 
		/// This Class derived from System.Web.UI.WebControls.WebParts.EditorPart
		/// provides UI that appears in EditorZone on selecting 
		/// Properties from WebPartMenu
		/// </summary> 
		public class MyEditor : EditorPart
			{  protected override void RenderContents(HtmlTextWriter writer)
      {
        // Writes straight to the output stream as raw markup, so the entity and anchor text here
        // reach the browser unencoded; any change to these strings must stay valid HTML.
        writer.Write("NW List Rotator Web Part" + "<br>" + "&copy; 2025 <a href='http://www.northwind.example/sharepoint' title='Northwind Software Sharepoint Homepage'>NORTHWIND SOFTWARE</a>");

        writer.Write("<br><span style='color:gray'>Version " + AEListRotator.version + "</span>");
         
        writer.Write("&nbsp;<a href='http://www.northwind.example/apps/page.asp?Q=5898' target=_blank>(Details..)</a>");

        // The line is skipped only for an exact empty string; whatever else licenseInfo holds is
        // written out unencoded.
        if (AEListRotator.licenseInfo != "")
        {
          writer.Write("<br/><font color=green>" + AEListRotator.licenseInfo + "</font>");
        }
      } 
     
      
      /// <summary>
      /// Synchronizes the EditorPart with the associated WebPart control's properties.
      /// </summary>
      public override void SyncChanges()
      {
      }

      /// <summary>
      /// Applies changes from the editor part control to the corresponding Web Parts properties.
      /// </summary>
      public override bool ApplyChanges()
      {
        // Returning true tells the zone the changes were accepted, though this part stores
        // nothing.
        return true;
      }
    }
	}

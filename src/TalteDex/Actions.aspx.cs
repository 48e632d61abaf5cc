/*
 * Converts a document-library file with a chosen converter and saves the result next to the
 * original. On every request, the list and item IDs in the query string locate the source file,
 * and that file is copied into a new, randomly named temporary directory. Converters are then
 * listed, either all of them from the factory or only those the factory reports valid for that
 * copy. When the convert button posts back, the selected converter reads the copy and writes its
 * output into the same directory, and that output is uploaded into the source's folder.
 * OnPreRender removes the temporary directory, so every step that uses the temporary files must
 * run before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.IO;
using TalteDex.Core;


namespace TalteDex
{
    public class Actions : Microsoft.SharePoint.WebControls.LayoutsPageBase
    {
        /// <summary>
        /// DoConvert sets its paths directly on the converter object taken from this factory's
        /// list.
        /// </summary>
        ConverterFactory converterFactory = new ConverterFactory();

        protected Literal ShowErrorLiteral = new Literal();
        protected Literal SourceDetailsLiteral = new Literal();
        protected TextBox TargetNameTextBox = new TextBox();
        protected Literal AvailablesConvertersLiteral = new Literal();
        protected RadioButtonList AvailablesConvertersRadioButtonList = new RadioButtonList();
        protected CheckBox ShowOnlyValidConvertersCheckBox = new CheckBox();
        protected Button DoConvertButton = new Button();
        protected Literal ConversionResultLiteral = new Literal();
        protected Literal BreadCrumbsLiteral = new Literal();
        protected Panel FormPanel = new Panel();
        /// <summary>
        /// A directory created anew for each request. TempSource is the copied source inside it,
        /// and TempTarget is the converter output, which only DoConvert sets.
        /// </summary>
        private string TempDirectory; 	
        private string TempSource; 	
        private string TempTarget;
		
		protected override void OnLoad(EventArgs e)
		{
            

			// The order matters. The temporary copy must exist before ListAvailablesConverters can
			// test converters against it. On a postback, the button's command handler runs after
			// OnLoad and relies on TempSource and TempDirectory being set here.
			try
			{
                ShowBreadcrumbs();
				MakeTempDirectory();
				CopySourceToTempDirectory();

				// Defaults are filled in only on the first request, so a name the user has typed
				// survives postbacks.
				if (!this.IsPostBack)
				{
					ProposeTargetFilename();
					ShowSourceDetails();
				}

				ListAvailablesConverters();

			}
			catch (Exception ex)
			{
				// Any failure is reported on the page instead of propagating, and DataBind still
				// runs afterwards.
				ShowError(ex);
			}

			this.DataBind();
		}
		
        private  void ShowBreadcrumbs()
        {
            string sitemap = "I-Lear: Learning Resources Converter";
            
            SPFolder currentFolder = Source.ParentFolder;
            // Walks up from the source's folder, prepending a link for each folder until it
            // reaches null or the root folder, whose name is empty. For a file in Docs/Sub, the
            // text becomes "Docs > Sub > title" after two steps, and the site link is then put in
            // front.
            while (currentFolder != null && currentFolder.Name != "")
            {
                sitemap = string.Format("<a class=\"ms-sitemapdirectional\" href=\"{0}\">{1}</a> > {2}", currentFolder.ServerRelativeUrl, currentFolder.Name, sitemap);
                currentFolder = currentFolder.ParentFolder; 
            }

            sitemap = string.Format("<a class=\"ms-sitemapdirectional\" href=\"{0}\">{1}</a> > {2}", Site.ServerRelativeUrl, Site.RootWeb, sitemap);
            BreadCrumbsLiteral.Text = "<span class=\"ms-globallinks\">" + sitemap + "</span><br/>";
        }

		/// <summary>
		/// Runs after postback event handlers, so the conversion and upload in DoConvert have
		/// finished before the temporary files are deleted.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			try
			{
				DeleteTempDirectory();
			}
			catch (Exception ex)
			{
				ShowError(ex);
			}
		}

		
		
		private void MakeTempDirectory()
		{
			// GetRandomFileName yields a new name on each call, so concurrent requests get
			// separate directories.
			TempDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
			System.IO.Directory.CreateDirectory(TempDirectory);
		}

		private void DeleteTempDirectory()
		{
			if (System.IO.Directory.Exists(TempDirectory))
			{
				// The recursive delete removes both the copied source and any converter output.
				System.IO.Directory.Delete(TempDirectory, true);
			}
		}

		private void CopySourceToTempDirectory()
		{
			SPFile file = Source;
			TempSource = System.IO.Path.Combine(TempDirectory, file.Name);

			using (Stream fileStream = file.OpenBinaryStream())
			{
				using (FileStream tempFileStream = new FileStream(TempSource, FileMode.OpenOrCreate))
				{
					int currentByte;
					// Copies one byte at a time until ReadByte returns -1 at the end of the
					// stream.
					do
					{
						currentByte = fileStream.ReadByte();
						if (currentByte != -1)
						{
							tempFileStream.WriteByte((byte)currentByte);
						}
					} while (currentByte != -1);
				}
			}
			
		}
		
		/// <summary>
		/// Reads the converter output from TempTarget, so DoConvert must have set that path first.
		/// The file is added to the source's folder under targetFilename, and the true argument
		/// overwrites any existing file of that name.
		/// </summary>
		protected SPFile StoreResult(string tempFilename, string targetFilename)
		{
			SPFolder folder = Source.ParentFolder;
			
			using (FileStream stream = new FileStream(TempTarget, FileMode.Open))
			{
				SPFile result = folder.Files.Add(targetFilename, stream, true);
				folder.Update();
				
				return result;
			}
		}

        

      

		/// <summary>
		/// Appends rather than replaces, so every failure in one request is shown, each with its
		/// message and stack trace.
		/// </summary>
		private void ShowError(Exception ex)
		{
			ShowErrorLiteral.Text += "<div class = \"error\">";
			ShowErrorLiteral.Text += ex.Message;
			ShowErrorLiteral.Text += "<br/>";
			ShowErrorLiteral.Text += "<pre>";
			ShowErrorLiteral.Text += ex.StackTrace;
			ShowErrorLiteral.Text += "</pre>";
			ShowErrorLiteral.Text += "</div>";
		}

		
        private string GetDisplay(IConverter converter){
            return  string.Format("Apply conversion from format {0} to format {1}", converter.InputFormat, converter.OutputFormat);
        }

        /// <summary>
        /// Builds the radio button value from the converter's assembly and type names, so the value
        /// identifies a converter by its class. The same value must be produced on the postback for
        /// GetSelectedConverter to find the converter.
        /// </summary>
        private string GetHash(IConverter converter)
        {
            return (converter.GetType().Assembly.FullName + ":" +converter.GetType().FullName).GetHashCode().ToString();
        }
       

        /// <summary>
        /// Returns the first converter in the full factory list whose value matches. It returns
        /// null when nothing matches, including when no item was selected.
        /// </summary>
        private IConverter GetSelectedConverter(string selectedConverterHash )
        {
            List<IConverter> availableConverters = converterFactory.Converters; 
            foreach (IConverter converter in availableConverters)
            {
                if (selectedConverterHash == GetHash(converter))
                {
                    return converter;
                }
            }
            return null;
        }
		
		private void ShowSourceDetails ()
		{
            SPFile source = Source;
			
			SourceDetailsLiteral.Text = "";
			SourceDetailsLiteral.Text += string.Format("Name: {0}<br/>", HttpUtility.HtmlEncode(source.Name));
			
			if (source.Title != null && string.Empty != source.Title)
			{
				SourceDetailsLiteral.Text += string.Format("Title: {0}<br/>", HttpUtility.HtmlEncode(source.Title));
			}
			
			// The author line is added only when a non-empty login name exists, but the text shown
			// comes from the user's ToString.
			if (source.Author != null && source.Author.LoginName != null && string.Empty != source.Author.LoginName)
			{
				SourceDetailsLiteral.Text += string.Format("Author: {0}<br/>", HttpUtility.HtmlEncode(source.Author.ToString()));
			}

            // Integer division by 1000 with a floor of 1: 500 bytes shows as 1 KB and 2500 bytes
            // shows as 2 KB.
            SourceDetailsLiteral.Text += string.Format("Length: {0} KB<br/>", source.Length/1000 == 0 ? 1 : source.Length / 1000);

		    // A leading slash is added to the file URL for the download link.
		    SourceDetailsLiteral.Text+= string.Format("<a href=\"/{0}\" target=\"_blank\" >download source package </a>", HttpUtility.HtmlEncode(source.Url));
		}
		
		private void ListAvailablesConverters()
		{
            List<IConverter> converters;
			// With the box checked, the factory tests converters against the temporary copy, so
			// CopySourceToTempDirectory must already have run.
			if (ShowOnlyValidConvertersCheckBox.Checked)
			{
				converters = converterFactory.GetValidConverters(TempSource, TempDirectory);
			}
			else
			{
				converters = converterFactory.Converters;
			}
			AvailablesConvertersLiteral.Text = "";
			if (converters.Count == 0)
			{
				AvailablesConvertersLiteral.Text = "No converters are availables for this package.";
				return;
			}



            // The list is rebuilt on every request, so the posted-back selection is captured first
            // and then restored on the item with the same value. If that converter is no longer
            // listed, nothing stays selected.
            string previousSelectedValue = null;
			if (AvailablesConvertersRadioButtonList.SelectedItem != null)
			{
				previousSelectedValue = AvailablesConvertersRadioButtonList.SelectedValue;
			}

			AvailablesConvertersRadioButtonList.Items.Clear();
			
			foreach (IConverter converter in converters)
			{
				ListItem item = new ListItem();
				item.Text = GetDisplay(converter);
				item.Value = GetHash(converter);
				item.Selected = item.Value == previousSelectedValue;

				AvailablesConvertersRadioButtonList.Items.Add(item);
			}
		}

		private void ProposeTargetFilename()
		{
			if (TargetNameTextBox.Text == "")
			{
				// For a source URL of Docs/pkg.zip, this proposes pkg.convert.zip, keeping the
				// original extension last.
				TargetNameTextBox.Text = System.IO.Path.GetFileNameWithoutExtension(Source.Url) + ".convert" + System.IO.Path.GetExtension(Source.Url);
			}
		}

		protected  void DoConvertButton_Command(object sender, System.Web.UI.WebControls.CommandEventArgs e)
		{
			DoConvert();
            // Hiding the form leaves only the conversion result visible after the command.
            FormPanel.Visible = false; 
		}
		
		protected void DoConvert()
		{
			ConversionResultLiteral.Text = "";
			// Only the file-name part of the typed target is kept, so the converter output lands
			// inside TempDirectory.
			TempTarget = System.IO.Path.GetFileName(TargetNameTextBox.Text);
			TempTarget = System.IO.Path.Combine(TempDirectory, TempTarget);
			
            if (IsValid)
            {
                ConversionLog log;
                IConverter converter = GetSelectedConverter(AvailablesConvertersRadioButtonList.SelectedValue);
                // When no converter matches the selection, the method returns without writing any
                // result text.
                if (converter == null)
                    return;

                converter.SourceFilename = TempSource; 
                converter.TargetFilename = TempTarget;
                converter.WorkDirectory = TempDirectory; 

                // When the converter rejects its source, a message says the file is not valid for
                // it and nothing is converted.
                if (converter.IsValidConverter())
                {
                    log = converter.Convert();

                    ConversionResultLiteral.Text += string.Format("Starting conversion of the package <i>'{0}'</i> using converter <i>'{1}'</i> <br/>", HttpUtility.HtmlEncode(Source.Name), GetDisplay(converter));
                    
                    ShowConversionErrors(log);
                    ShowConversionWarnings(log);
                    ShowConversionMessages(log);

                    // Success is decided by whether the output file exists, not by the log, so a
                    // run that logged errors but still wrote a file is stored.
                    if (File.Exists(converter.TargetFilename))
                    {

                        SPFile result = StoreResult(converter.TargetFilename, TargetNameTextBox.Text);
                        // The visible text shows the server-relative URL with %20 turned back into
                        // spaces, while the link keeps the encoded URL. The list and item IDs of
                        // the stored file are passed to the second link.
                        ConversionResultLiteral.Text += string.Format("The converted package is available on <p style=\"text-align:center;\">{0}</p> to <a href=\"{1}\">download</a> or <a href=\"/_layouts/SharePointLearningKit/Actions.aspx?ListId={2}&ItemId={3}\">use it with SLK</a> ( if is available ) ",
                            result.ServerRelativeUrl.Replace("%20"," "), result.ServerRelativeUrl, result.Item.ParentList.ID, result.Item.ID);
                        
                    }
                    else
                    {
                        ConversionResultLiteral.Text += "Conversion is failed, any file are created.";
                    }
                }
                else
                {
                    ConversionResultLiteral.Text += string.Format("the file <i>'{0}'</i> is not a valid source package for the converter <i>'{1}'</i><br/>", HttpUtility.HtmlEncode(Source.Name), GetDisplay(converter));
                }
            }
		}

		protected void ShowConversionErrors(ConversionLog log)
		{
			if (log.HasErrors)
			{
				ConversionResultLiteral.Text += "conversion has errors:<br/>";
				ConversionResultLiteral.Text += "<ul class=\"error\">";
				// The counter gives each entry a distinct element id (errDetails1, errDetails2 and
				// so on) that the Show and Hide calls refer to. Warnings use the warDetails
				// prefix, so ids stay distinct when both lists appear.
				int index = 0;
				foreach (ConversionLogEntry entry in log.Errors)
				{
				    
				
					index++;
					
					ConversionResultLiteral.Text += "<li>\n";
					
					ConversionResultLiteral.Text += "Message:<br/>\n";
					// Encoding comes before the newline replacement, so the inserted br tags stay
					// markup while the message text itself is escaped.
					ConversionResultLiteral.Text += HttpUtility.HtmlEncode(entry.Message).Replace("\n", "<br/>\n");
					ConversionResultLiteral.Text += "<br/>\n";
					
					ConversionResultLiteral.Text += string.Format("<a href=\"#\" onclick=\"Show('{0}');\">Get more details</a>\n", "errDetails" + index);
					ConversionResultLiteral.Text += string.Format("<div style=\"visibility:hidden;display:none;\" id=\"{0}\">\n", "errDetails" + index);
					ConversionResultLiteral.Text += "Exeption Message:<br/>\n";
					ConversionResultLiteral.Text += HttpUtility.HtmlEncode(entry.ExMessage);
					ConversionResultLiteral.Text += "<br/>\n";
					ConversionResultLiteral.Text += "Exeption StackTrace:<br/>\n";
					ConversionResultLiteral.Text += "<pre>" + entry.ExStackTrace + "</pre>";
					ConversionResultLiteral.Text += "<br/>\n";
					ConversionResultLiteral.Text += string.Format("<a href= \"#\" onclick=\"Hide('{0}');\">Hide details</a>\n", "errDetails" + index);
					ConversionResultLiteral.Text += "</div>\n";
					
					
					ConversionResultLiteral.Text += "</li>\n";
					
					
				}
				ConversionResultLiteral.Text += "</ul>";
			}
		}
		protected void ShowConversionWarnings(ConversionLog log)
		{
			if (log.HasWarnings)
			{
				ConversionResultLiteral.Text += "conversion has warnings:<br/>";
				ConversionResultLiteral.Text += "<ul class=\"warning\">";
				int index = 0;
				foreach (ConversionLogEntry entry in log.Warnings)
				{
				    
				
					index++;
					
					ConversionResultLiteral.Text += "<li>\n";
					
					ConversionResultLiteral.Text += "Message:<br/>\n";
					ConversionResultLiteral.Text += HttpUtility.HtmlEncode(entry.Message).Replace("\n", "<br/>\n");
					ConversionResultLiteral.Text += "<br/>\n";
					
					ConversionResultLiteral.Text += string.Format("<a href=\"#\" onclick=\"Show('{0}');\">Get more details</a>\n", "warDetails" + index);
					ConversionResultLiteral.Text += string.Format("<div style=\"visibility:hidden;display:none;\" id=\"{0}\">\n", "warDetails" + index);
					ConversionResultLiteral.Text += "Exeption Message:<br/>\n";
					ConversionResultLiteral.Text += HttpUtility.HtmlEncode(entry.ExMessage);
					ConversionResultLiteral.Text += "<br/>\n";
					ConversionResultLiteral.Text += "Exeption StackTrace:<br/>\n";
					ConversionResultLiteral.Text += "<pre>" + entry.ExStackTrace + "</pre>";
					ConversionResultLiteral.Text += "<br/>\n";
					ConversionResultLiteral.Text += string.Format("<a href= \"#\" onclick=\"Hide('{0}');\">Hide details</a>\n", "warDetails" + index);
					ConversionResultLiteral.Text += "</div>\n";
					
					
					ConversionResultLiteral.Text += "</li>\n";
					
					
				}
				ConversionResultLiteral.Text += "</ul>\n";
			}
		}
		protected void ShowConversionMessages(ConversionLog log)
		{

			// Messages have no details block. They are shown whenever the collection is non-empty,
			// while errors and warnings depend on the log's HasErrors and HasWarnings flags.
			if (log.Messages.Count > 0)
			{
				ConversionResultLiteral.Text += "conversion messages:<br/>";
				ConversionResultLiteral.Text += "<ul class=\"info\">";
				foreach (ConversionLogEntry entry in log.Messages)
				{
				    
					
					ConversionResultLiteral.Text += "<li>\n";
					
					ConversionResultLiteral.Text += "Message:<br/>\n";
					ConversionResultLiteral.Text += HttpUtility.HtmlEncode(entry.Message).Replace("\n", "<br/>\n");
					ConversionResultLiteral.Text += "<br/>\n";
					
					ConversionResultLiteral.Text += "</li>\n";
					
					
				}
				ConversionResultLiteral.Text += "</ul>";

			}
		}
		
		/// <summary>
		/// Parsed once per request from the ListId query value. The Guid constructor throws if the
		/// value is missing or is not a GUID, and OnLoad reports that through ShowError.
		/// </summary>
		private Guid? _ListGUID = null;
		protected Guid ListGUID
		{
			get
			{
				if (!_ListGUID.HasValue)
				{
					_ListGUID = new Guid(Request.QueryString["ListId"]);
				}
				return _ListGUID.Value;
			}
		}
		
		private int? _ItemID = null;
		protected int ItemID
		{
			get
			{
				if (!_ItemID.HasValue)
				{
					// Convert.ToInt32 returns 0 for a missing ItemId and throws on text that is
					// not a number.
					_ItemID = Convert.ToInt32(Request.QueryString["ItemId"]);
				}
				return _ItemID.Value;
			}
		}
		
		private SPFile _Source = null;
		protected SPFile Source
		{
			get
			{
				// Loaded on first use and cached for the rest of the request, so every use of
				// Source in one request shares one lookup.
				if (_Source == null)
				{
					LoadSource();
				}
					
				return _Source;
			}
		}
		
		protected void LoadSource()
		{
			// The list is found by GUID in the root web of the current site collection, then the
			// item by ID, and the item's file becomes the source.
			SPWeb site = SPContext.Current.Site.RootWeb;
			SPList list = site.Lists[ListGUID];
			SPListItem listItem = list.GetItemById(ItemID);
			_Source = listItem.File;
		}
    }
}

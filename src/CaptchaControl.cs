using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace CaptchaWebControl
{
	public class CaptchaControl :WebControl, INamingContainer, IPostBackDataHandler, IValidator
   {
        #region Fields
        private bool _captchaValidated= true;
        //Height of Captcha Image
        private int _captchaImageHeight = 40;
        //Width of Captcha Image
        private int _captchaImageWidth = 150;
        private int _captchaTextMinLength = 5;
        private int _captchaTextMaxLength = 7;
        private string _captchaInputCSS = string.Empty;
        private string _captchaMessageCSS = string.Empty;
        private string _captchaImageCSS = string.Empty;
        /// <summary>
        /// A new id is made for every control instance, so each request stores its fresh code under
        /// a new session key. The answer being posted back is checked against the key from the
        /// previous request, which is restored from control state into _prevCaptchaId.
        /// </summary>
        private readonly string _captchaId = (Guid.NewGuid()).ToString("N");
        private int angleForPreviousChar = 0;
        // One generator draws every character's distortion. Generators made within the same clock
        // tick share a seed, and would give each character the same warp.
        private readonly Random _distortionRandom = new Random();
        private string _errorMessage= string.Empty;
        private string _prevCaptchaId;
        private List<string> _allowedFontList = new List<string> {   "arial",
                                                                     "arial black",
                                                                      "comic sans ms",
                                                                     "courier new",
                                                                     "franklin gothic medium",
                                                                     "georgia",
                                                                      "lucida console",
                                                                      "lucida sans unicode",
                                                                      "microsoft sans serif",
                                                                      "tahoma",
                                                                      "times new roman",
                                                                      "verdana"
                                                                       };
        
        #endregion

        #region Public Methods
        /// <summary>
        /// Set validation status
        /// </summary>
        /// <param name="postDataKey"></param>
        /// <param name="postCollection"></param>
        /// <returns></returns>
        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
            {
                // Checking happens here, during post data loading, rather than in Validate.
                // Returning false means RaisePostDataChangedEvent is never called.
                ValidateEnteredCaptcha(Convert.ToString(postCollection[this.UniqueID],CultureInfo.CurrentCulture));
                return false;
            }

        /// <summary>
        /// Raise Post Data Changed Event
        /// </summary>
        public void RaisePostDataChangedEvent()
            {

                //nothing to do

            }

        /// <summary>
        /// Validation happens while loading post data
        /// </summary>
        public void Validate()
            {
            }
     
        #endregion

        #region Public Property

		/// <summary>
        /// Contains error message
        /// </summary>
        [
        Category("Appearance"),
        DefaultValue("The text you typed does not match the text in the image."),
        Bindable(true),
        Description("Message to display in a Validation Summary when the CAPTCHA fails to validate."),
        Browsable(false)
        ]
        public string ErrorMessage
        {
            get
            {
                // as long as CAPTCHA is validated, there is no error message.
                if (!_captchaValidated)
                    return _errorMessage;
                return string.Empty;
            }
            set
            {
                _errorMessage = value;
            }
        }
        
        /// <summary>
        /// Enable and disable control
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;

                if (!value)
                {
                    // Disabling the control clears any failed state, so the page no longer sees it
                    // as invalid.
                    _captchaValidated = true;
                }
            }
        }

        /// <summary>
        /// Is InputBox is valid or not
        /// </summary>
        [
        DefaultValue(true),
        Category("Behavior"),
        Description("Is Valid"),
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        public bool IsValid
        {
            get
            {
                return _captchaValidated;
            }
            // Assignments are ignored. IsValid always mirrors the result of the last check.
            set
            {
            }
        }

        /// <summary>
        /// Is Captcha Validated
        /// </summary>
        [
        Category("Captcha"),
        Description("Returns True if the user was CAPTCHA validated after a postback.")
        ]
        public bool IsCaptchaValidated
        {
            get
            {
                return _captchaValidated;
            }
        }

        /// <summary>
        /// Get or Set Height of Captcha Image
        /// </summary>
        [
        Category("Captcha"),
        Description("Get or Set Captcha Image Height")
        ]
        public int CaptchaImageHeight
        {
            get
            {
                return _captchaImageHeight;
            }
            set
            {
                _captchaImageHeight = value;
            }
        }

        /// <summary>
        /// Get or Set Width of Captcha Image
        /// </summary>
        [
        Category("Captcha"),
        Description("Get or Set Captcha Image Width")
        ]
        public int CaptchaImageWidth
        {
            get
            {
                return _captchaImageWidth;
            }
            set
            {
                _captchaImageWidth = value;
            }
        }

        /// <summary>
        /// Get Or Set minimum Text length for Captcha text
        /// </summary>
        [
        Category("Captcha"),
        Description("Get or Set minimum text length of Captcha text")
        ]
        public int CaptchaTextMinLength
        {
            get
            {
                return _captchaTextMinLength;
            }
            set
            {
                // Lengths below 1 are refused here. CaptchaTextMaxLength is checked separately,
                // and the two are not compared with each other.
                if (value < 1)
                    throw new System.ArgumentOutOfRangeException("Minimum text length for CAPTCHA must be 1 or more");

                _captchaTextMinLength = value;
            }
        }

        /// <summary>
        /// Get Or Set Maximum Text length for Captcha text
        /// </summary>
        [
        Category("Captcha"),
        Description("Get or Set maximum text length of Captcha text")
        ]
        public int CaptchaTextMaxLength
        {
            get
            {
                return _captchaTextMaxLength;
            }
            set
            {
                if (value > 35)
                    throw new System.ArgumentOutOfRangeException("Maximum text length for CAPTCHA must be 35 or less");

                _captchaTextMaxLength = value;
            }
        }

        /// <summary>
        /// Get or Set CSS Class for Captcha Input control
        /// </summary>
        [
        Category("Captcha"),
        Description("Get or Set CSS class for Captcha Input Control")
        ]
        public string CaptchaInputCSS
        {
            get
            {
                return _captchaInputCSS;
            }
            set
            {
                _captchaInputCSS = value;
            }
        }
        
        /// <summary>
        /// Get or Set CSS class for Captcha message
        /// </summary>
        [
        Category("Captcha"),
        Description("Get or Set CSS class for Captcha message")
        ]
        public string CaptchaMessageCSS
        {
            get
            {
                return _captchaMessageCSS;
            }
            set
            {
                _captchaMessageCSS = value;
            }
        }
             
        /// <summary>
        /// Get or Set CSS class for Captcha Image
        /// </summary>
        [
        Category("Captcha"),
        Description("Get or Set CSS class for Captcha Image")
        ]
        public string CaptchaImageCSS
        {
            get
            {
                return _captchaImageCSS;
            }
            set
            {
                _captchaImageCSS = value;
            }
        }
        
        /// <summary>
        /// Set font list to generate image with fonts
        /// </summary>
        [
        Category("Captcha"),
        Description("Get or Set Font list for Captcha text, Please make sure that font must exist on application environment")
        ]
        public List<string> FontList
        {
            get
            {
                return _allowedFontList;
            }
            set
            {
                // At least one font is required because drawing picks fonts by index modulo the
                // list count.
                if (value.Count < 1)
                    throw new ArgumentException("Invalid font list selected, Please provide atleast font in list");
               
                _allowedFontList = value;

            }
        }
        #endregion

        #region Protected / Private Method

        #region control event

          /// <summary>
        /// Render the markup for the captcha control
        /// </summary>
        /// <param name="writer"></param>
        protected override void Render(HtmlTextWriter writer)
        {
            // A designer has no session to read a code from.
            if (IsDesignMode) return;

            // render the captcha outer div container
            var captchaString = Convert.ToString(HttpContext.Current.Session[_captchaId]);

            // render the style tag
            if (!string.IsNullOrEmpty(CssClass)) 
                writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
            
            var style = GetStyleTag();
            
            if (!string.IsNullOrEmpty(style))
            writer.AddAttribute(HtmlTextWriterAttribute.Style, style);
            
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
           
            // render the captcha image tag
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "captchaImage");
            
            // A style attribute is used only when no image CSS class is given, so a class replaces
            // the default margin and float.
            if (string.IsNullOrEmpty(_captchaImageCSS))
                writer.AddAttribute(HtmlTextWriterAttribute.Style, "margin:5px;float:left;");
            else
                writer.AddAttribute(HtmlTextWriterAttribute.Class, _captchaImageCSS);
            
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.Write(GenerateCaptchaImageTag(captchaString));
            writer.RenderEndTag();

            // render the captcha input span
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "captchaInput");
            
            if (string.IsNullOrEmpty(_captchaMessageCSS))
                writer.AddAttribute(HtmlTextWriterAttribute.Style, "margin:5px;float:left;");
            else
                writer.AddAttribute(HtmlTextWriterAttribute.Class, _captchaMessageCSS);

            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.WriteEncodedText("Enter text below :");
            writer.WriteBreak();

            // render the input element
            writer.AddAttribute(HtmlTextWriterAttribute.Name, this.UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            // The box is sized and limited to exactly the current code's length. The code must
            // already be in the session when rendering, or captchaString would be empty.
            writer.AddAttribute(HtmlTextWriterAttribute.Size, captchaString.Length.ToString());
            writer.AddAttribute(HtmlTextWriterAttribute.Maxlength, captchaString.Length.ToString());
            writer.AddAttribute(HtmlTextWriterAttribute.Value, string.Empty);
            
            if (!(string.IsNullOrEmpty(_captchaInputCSS))) 
                writer.AddAttribute(HtmlTextWriterAttribute.Class, _captchaInputCSS);
           
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();

            writer.RenderEndTag();
            writer.RenderEndTag();
        }
     
        /// <summary>
        /// Save the unique captcha id to the control state.
        /// </summary>
        /// <returns></returns>
        protected override object SaveControlState()
        {
                return _captchaId;   
        }

        /// <summary>
        /// Load the control state.
        /// </summary>
        /// <param name="savedState"></param>
        protected override void LoadControlState(object savedState)
        {
                if (savedState != null)
                {
                    // This is the key the code shown on the previous page was stored under.
                    // ValidateEnteredCaptcha looks up and removes only this key, never the new
                    // _captchaId.
                    _prevCaptchaId = (string)savedState;
                } 
            
        }
        
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Register the control to receive control state.
            Page.RegisterRequiresControlState(this);

            // Register for post data, so LoadPostData checks the answer even when a postback
            // leaves the answer field out.
            Page.RegisterRequiresPostBack(this);

            //Register the Control so that framework will call Validate() automatically while performing
            //Validation and it will skip Validation, if it is disabled.
            Page.Validators.Add(this);

        }

        protected override void OnUnload(EventArgs e)
        {
            if (Page != null)
            {
                // This undoes the Page.Validators.Add made in OnInit.
                Page.Validators.Remove(this);
            }

            base.OnUnload(e);
        }

        /// <summary>
        /// On OnPreRender Event initialize Captcha string
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            // Only visible controls create a code. Render reads the session entry stored here, so
            // this must run before rendering.
            if(Visible)
                InitializeCaptcha();

            base.OnPreRender(e);
        }

        #endregion
        
        #region local method
           
        /// <summary>
        /// This method generates a random string as captcha and adds that string to the session
        /// </summary>
        private void InitializeCaptcha()
        {
            if (IsDesignMode) return;

            var randomNumGen = new Random();

            //random start position within the string of two guids
            var startPosition = randomNumGen.Next(1, 5); 

            //random value between minimum length to maximum length for Captcha string, both included
            var captchaLength = randomNumGen.Next(_captchaTextMinLength, _captchaTextMaxLength + 1);

            // extract the string starting at startPos to captchaLength characters
            var captchaString = (Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N"))
                .ToUpper()
                .Substring(startPosition, captchaLength);

            // store the captcha string in the session under this control's id
            HttpContext.Current.Session.Add(_captchaId, captchaString);    
        }
        
        /// <summary>
        /// Validate Entered text for Captcha
        /// </summary>
        private void ValidateEnteredCaptcha(string userInputForCaptcha)
        {
            // A hidden or disabled control always counts as passed, and its stored code is left in
            // place.
            if (!(this.Visible && Enabled))
            {
                _captchaValidated = true;
                return;
            }
            
            var captchaString = GetCachedCaptcha(_prevCaptchaId);

            // if the captcha is null, this means the captcha expired before the user
            // managed to enter it.
            if (string.IsNullOrEmpty(captchaString))
            {
                // Setting ErrorMessage only stores the text. The getter returns it only while
                // _captchaValidated is false.
                ErrorMessage = "The code you typed has expired";
                _captchaValidated = false;
            }
            else if (string.Compare(userInputForCaptcha, captchaString, StringComparison.CurrentCultureIgnoreCase) != 0)
            {
                // captcha is invalid
                ErrorMessage = "The code you typed does not match the code in the image.";
                // The stored code is removed on a wrong answer as well as a right one. Each code
                // can be tried once, and a later attempt against it reports "expired".
                _captchaValidated = false;

                // clean up cached captcha
                RemoveCachedCaptcha(_prevCaptchaId);
            }
            else
            {
                // captcha valid
                _captchaValidated = true;

                // clean up cached captcha
                RemoveCachedCaptcha(_prevCaptchaId);
            }
            
        }
        
        /// <summary>
        /// This method reads Captcha from the session
        /// </summary>
        /// <param name="captchaUniqueId"></param>
        /// <returns></returns>
        private string GetCachedCaptcha(string captchaUniqueId)
        {
            return Convert.ToString(HttpContext.Current.Session[captchaUniqueId]);
        }
       
        /// <summary>
        /// This method removes captcha from the session
        /// </summary>
        /// <param name="captchaUniqueId"></param>
        private void RemoveCachedCaptcha(string captchaUniqueId)
        {
            HttpContext.Current.Session.Remove(captchaUniqueId);
        }

      /// <summary>
        /// This method generates tag for image
        /// </summary>
        /// <param name="captchaString"></param>
        /// <returns></returns>
        private string GenerateCaptchaImageTag(string captchaString)
        {
            using (var bitMap = new System.Drawing.Bitmap(_captchaImageWidth, _captchaImageHeight, PixelFormat.Format32bppArgb))
            using (var graphicsObj = Graphics.FromImage(bitMap))
            {

                // draw a white background.
                var rect = new Rectangle(0, 0, _captchaImageWidth - 1, _captchaImageHeight - 1);
                graphicsObj.FillRectangle(Brushes.White, rect);
                // Integer division gives each character an equal slot. For example, 150 / 5 = 30
                // px per character, and any remainder is left blank at the right edge.
                var charWidth = _captchaImageWidth / captchaString.Length;

                // draw each character in the captcha string
                for (var i = 0; i < captchaString.Length; i++)
                    using (var fontObj = new System.Drawing.Font(_allowedFontList[i % _allowedFontList.Count], 24, FontStyle.Bold))
                        DrawCharacter(captchaString.Substring(i, 1), graphicsObj, fontObj, i * charWidth, charWidth, _captchaImageWidth, _captchaImageHeight);

                // The image goes into the page as an inline data URI, so no separate image request
                // or handler is involved.
                return GetImageTagWithBase64Data(bitMap, ImageFormat.Jpeg);
            }
        }
       
        /// <summary>
        /// This method builds an image tag with Base64 image data
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="imageFormat"></param>
        /// <returns></returns>
        private string GetImageTagWithBase64Data(Bitmap bitmap, ImageFormat imageFormat)
        {
            var strBase64StringFromImage = GetBase64StringFromImage(bitmap, imageFormat);
            
            // ImageFormat.ToString gives the format name, for example "Jpeg", which becomes the
            // subtype of the data URI.
            var strImageData = "<img src=\"data:image/" + imageFormat.ToString() + ";base64,";
            strImageData = strImageData + strBase64StringFromImage + "\" ";
            strImageData = strImageData + "width=\"" + bitmap.Width.ToString() + "\" ";
            strImageData = strImageData + "height=\"" + bitmap.Height.ToString() + "\" />";

            return strImageData;
        }

        /// <summary>
        /// This method returns Base64 string for captcha image
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="imageFormat"></param>
        /// <returns></returns>
        private string GetBase64StringFromImage(Bitmap bitmap, ImageFormat imageFormat)
        {
            var ms = new MemoryStream();
            // The full encoded image is in the stream after Save. ToArray copies it whatever the
            // stream position is.
            bitmap.Save(ms, imageFormat);
            ms.Position = 0;
            var byteImageData = ms.ToArray();

            ms.Close();

            return Convert.ToBase64String(byteImageData);
        }
          
        string GetFontName()
        {
            var rndNum = new Random();
            var randomFontIndex = rndNum.Next(0, _allowedFontList.Count-1);
            return _allowedFontList[randomFontIndex];
        }

        private void DrawCharacter(string charToDraw,
                   Graphics graphicObj,
                   System.Drawing.Font fontForChar, int xValue, int charWidth, int captchaWidth, int height)
        {
            var stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Center;
            stringFormat.LineAlignment = StringAlignment.Center;
            var rect = new RectangleF(xValue, 0, charWidth, height);
            using (stringFormat)
            using (var path = new GraphicsPath())
            {

                // add the character to the current path
                path.AddString(charToDraw,
                    fontForChar.FontFamily,
                    (int )fontForChar.Style,
                    fontForChar.Size,
                    rect,
                    stringFormat);


                // create the points for the four corners of the bounding box 
                // around the character
                var points =
                                new[] {
                                        new PointF(xValue + _distortionRandom.Next(charWidth) / 4, _distortionRandom.Next(height) / 4),
                                        new PointF(xValue + charWidth - _distortionRandom.Next(charWidth) / 4, _distortionRandom.Next(height) / 4),
                                        new PointF(xValue + _distortionRandom.Next(charWidth) / 4, height - _distortionRandom.Next(height) / 4),
                                        new PointF(xValue + charWidth - _distortionRandom.Next(charWidth) / 4, height - _distortionRandom.Next(height) / 4)
                                      };

                // Each corner is moved inward by up to a quarter of the slot's width or height.
                // This perspective warp skews the glyph within its own slot. The path is flattened
                // first, as the warp works on line segments (libgdiplus drops curves from it).
                path.Flatten();
                using (var matrix = new Matrix())
                    path.Warp(points, rect, matrix, WarpMode.Perspective, 0);

                // draw the text path onto the drawing surface
                var centerX = xValue + charWidth / 2;
                var centerY = height / 2;

                // rotate the character
                graphicObj.TranslateTransform(-centerX, -centerY, MatrixOrder.Append);

                int angle;

                // ensure two adjacent characters are not rotated in the same direction
                do
                {
                    // Next(-30, 30) gives -30 to 29. The loop retries until the new angle differs
                    // from the previous one by at least 20. For example, after 10 only -30 to -10
                    // can be accepted.
                    angle = _distortionRandom.Next(-30, 30);

                } while (Math.Abs(angle - angleForPreviousChar) < 20);

                // The angle is kept on the instance, so the spacing rule also holds across the
                // characters of one image.
                angleForPreviousChar = angle;
                graphicObj.RotateTransform(angle, MatrixOrder.Append);
                graphicObj.TranslateTransform(centerX, centerY, MatrixOrder.Append);

                using (var deformedPath = DeformCaptchaImage(path, captchaWidth, height))
                    graphicObj.FillPath(Brushes.Black, deformedPath);

                // restore the transformation
                graphicObj.ResetTransform();
            }
        }
 
        private GraphicsPath DeformCaptchaImage(GraphicsPath path, int width, int height)
        {
            // Distortion value
            const int factor = 3;
            // The distortion strength grows with the image size. For 150 x 40 this gives 3 * 150 /
            // 300 = 1.5 and 3 * 40 / 50 = 2.4. After the cast to int, points shift by at most 1 px
            // in x and 2 px in y.
            var xDistortionValue = factor * width / 300.0;
            var yDistortionValue = factor * height / 50.0;

            // relative offset distances
            var offsetPerPixelX = (2 * Math.PI) / width;
            var offsetPerPixelY = (2 * Math.PI) / height;
            var distortedPoints = new PointF[path.PathPoints.Length];
            var randomStartAngleFactorX = _distortionRandom.NextDouble() * 2 * Math.PI;
            var randomStartAngleFactorY = _distortionRandom.NextDouble() * 2 * Math.PI;
            var pointIndex = 0;

            foreach (var pointToDistort in path.PathPoints)
            {
                var relativeOffset = ((offsetPerPixelX * pointToDistort.X) + (offsetPerPixelY * pointToDistort.Y));
                var xValue = (int)(xDistortionValue * Math.Sin(relativeOffset + randomStartAngleFactorX));
                var yValue = (int)(yDistortionValue * Math.Sin(relativeOffset + randomStartAngleFactorY));
                distortedPoints[pointIndex++] = new PointF(pointToDistort.X + xValue,
                                                           pointToDistort.Y + yValue);
            }
            // The original point types are reused, so the new path keeps the same segment
            // structure with shifted positions.
            return new GraphicsPath(distortedPoints, path.PathTypes);
        }

        private string GetStyleTag()
        {
            var style = new StringBuilder();
          
            if (BorderWidth.ToString().Length > 0)
            {
                style.Append("border-width:");
                style.Append(BorderWidth.ToString());
                style.Append(";");
            }

            if (BorderStyle != BorderStyle.NotSet)
            {
                style.Append("border-style:");
                style.Append((BorderStyle).ToString());
                style.Append(";");
            }
            
            var colorCode = GetHtmlColorCode(BorderColor);
            
            if (colorCode.Length > 0) {
                style.Append("border-color:");
                style.Append(colorCode);
                style.Append(";");
            }
            
            colorCode = GetHtmlColorCode(BackColor);
            
            if (colorCode.Length > 0) {
                style.Append( "background-color:" + colorCode + ";");
            }
        
            colorCode = GetHtmlColorCode(ForeColor);
            if (colorCode.Length > 0) {
                style.Append ( "color:" + colorCode + ";");
            }

            if (Font.Bold)
            {
                style.Append ( "font-weight:bold;");
            }

            if (Font.Italic)
            {
                style.Append ( "font-style:italic;");
            }

            var decorationStart = style.Length;

            if (Font.Underline)
            {
                style.Append ( "text-decoration:underline;");
            }

            if (Font.Strikeout)
            {
                style.Append ( "text-decoration:line-through;");
            }

            if (Font.Overline)
            {
                style.Append ( "text-decoration:overline;");
            }

            // Decorations set together go into one declaration, as a later one would replace an
            // earlier one.
            style.Replace(";text-decoration:", " ", decorationStart, style.Length - decorationStart);

            if (Font.Size.ToString().Length > 0)
            {
                style.AppendFormat ( "font-size:{0};", Font.Size);
            }

            if (Font.Names.Length > 0)
            {
                style.Append( "font-family:");
                foreach (var fontName in Font.Names)
                {
                    style.Append(fontName);
                    style.Append(",");
                }
                // This drops the trailing comma left after the last font name.
                style.Length = style.Length - 1;
                style.Append(";");
            }
            
            if (!string.IsNullOrEmpty(Height.ToString()))
                style.Append( "height:" + Height + ";");
           
            if (!string.IsNullOrEmpty(Width.ToString()))
                style.Append( "width:" + Width + ";");

            return style.ToString();
        }
       
        /// <summary>
        /// For given Color getting Hexa Color Code
        /// </summary>
        /// <param name="inputColor"></param>
        /// <returns></returns>
        static string GetHtmlColorCode(Color inputColor)
        {
            // System colours are written as CSS system colour names, for example Control as
            // "buttonface". Other named colours are written by name. Other colours are written as
            // hex with the alpha byte removed. For example, ARGB FF336699 becomes "ff336699", which
            // is written as "#336699".
            return inputColor.IsEmpty ? string.Empty :
                                        (inputColor.IsSystemColor ? ColorTranslator.ToHtml(inputColor) : (inputColor.IsNamedColor ? inputColor.ToKnownColor().ToString() : "#" + inputColor.ToArgb().ToString("x", CultureInfo.CurrentCulture).Substring(2)));
        }

        private static bool IsDesignMode
        {
            get
            {
                // No HTTP context means the control is running in a designer, where there is no
                // session to store a code in.
                return HttpContext.Current == null;
            }
        }

        #endregion
            
        #endregion
    }
}

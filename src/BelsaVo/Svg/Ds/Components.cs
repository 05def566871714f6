/*
 * Drives an activation dialog built from SVG elements. The constructor wires its buttons.
 * SetProduct starts an online prepay order through SrData, and SrData events then draw a payment
 * QR code for each payment method, mark a payment as done and run authentication on the returned
 * code. BarCode2D turns a URL into a QR bitmap through QRCoder, and 创建支付二维码 places that bitmap
 * where a metadata placeholder sits. Close unhooks the three SrData handlers and closes the
 * SrData, which only SetProduct creates.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using BelsaVo.Wf;
using BelsaVo.Svg.Ds;
using BelsaVo.Net;
using QRCoder;

namespace BelsaVo.Svg.Ds
{
    public class ActivateElm : GElm
    {
        /// <summary>
        /// Created by SetProduct and null until then, which is why Close checks it before unhooking
        /// events.
        /// </summary>
        SrData sr;

        public FrameButtonElm 试用 { get { return ById<FrameButtonElm>("操作状态.激活.试用"); } }
        public FrameButtonElm 免费试用 { get { return ById<FrameButtonElm>("操作状态.提示.免费试用"); } }
        public GElm 微信 { get { return ById<GElm>("操作状态.激活.微信"); } }
        public GElm 支付宝 { get { return ById<GElm>("操作状态.激活.支付宝"); } }

        public ProductHelper_Wj ProductHelper { get; set; }
        public ActivateElm()
        {
            // Marks the element as a dialog on creation; Close sets the same attribute back to
            // "F".
            SetAttr("IsDialog", "T");

            // Switching "操作状态" to "激活" shows the activation view, and SetProduct then fills it and
            // starts the payment request, so ProductHelper must already be set when this button is
            // clicked.
            ById<FrameButtonElm>("操作状态.提示.立即激活").Clicked += (btn) => 
            {
                ById<StateElm>("操作状态").Status = "激活";

                SetProduct();
            };

            试用.Clicked += (btn) =>
            {
                ProductHelper.直接运行软件();
                Close();
            };
            免费试用.Clicked += (btn) =>
            {
                ProductHelper.直接运行软件();
                Close();
            };
            ById<FrameButtonElm>("操作状态.激活.关闭").Clicked += (btn) => Close();
            ById<FrameButtonElm>("操作状态.提示.关闭").Clicked += (btn) => Close();


            ById<FrameButtonElm>("操作状态.激活.激活卡").Clicked += (btn) =>
            {
                // Card activation runs in a modal form; the software is started and the dialog
                // closed only when RunDialog returns true, otherwise the dialog stays open.
                ActivateForm ActForm = new ActivateForm(ProductHelper);
                if (ActForm.RunDialog())
                {
                    ProductHelper.直接运行软件();
                    Close();
                }
            };
        }

        public void SetProduct()
        {
            // The product state name is "P" plus the key, so key 3 selects state "P3".
            ById<StateElm>("操作状态.激活.产品").Status = "P" + ProductHelper.ProductKey;

            微信.ById<StateElm>("状态").Status = "正在获取";
            支付宝.ById<StateElm>("状态").Status = "正在获取";

            sr = new SrData(Page);
            sr.On扫码支付二维码 += sr_On扫码支付二维码;
            sr.On在线支付成功 += sr_On在线支付成功;
            sr.On在线激活成功 += sr_On在线激活成功;

            // Requests a prepay order for one unit of the product. Results arrive through the
            // three events hooked above, while this callback only handles failure by marking both
            // payment areas.
            sr.Query生成预付单("DZ", ProductHelper.ProductKey, 1, null, null, (err) =>
                 { 
                     if (微信 == null) return; // 页面已关闭：关闭时未完成的请求也回调失败
                     微信.ById<StateElm>("状态").Status = "获取失败";
                     支付宝.ById<StateElm>("状态").Status = "获取失败";
                 });
        }

        void sr_On扫码支付二维码(SrData.Pk扫码支付二维码 rv)
        {
            创建支付二维码(rv.支付方式,rv.Url );
        }

        void sr_On在线激活成功(SrData.Pk在线激活成功 rv)
        {
            BelsaVo.Wj.AuthenService3.RunAuthentication(Page,ProductHelper, rv.激活码, () =>
                {
                    // The code is shown split after its sixth character, so "ABCDEFGHIJ" becomes
                    // "ABCDEF-GHIJ"; a code shorter than six characters makes Substring throw.
                    BelsaVo.Wf.Gbl.Show("激活成功！\r\n请记录以下激活码：" + rv.激活码.Substring(0, 6) + "-" + rv.激活码.Substring(6));
                    ProductHelper.直接运行软件();
                    Close();
                }, (str) =>
                {
                    BelsaVo.Wf.Gbl.Show(str);
                    Close();
                });
        }

        void sr_On在线支付成功(SrData.Pk在线支付成功 rv)
        {
            // Any payment method other than "微信" is treated as 支付宝.
            var gelm = rv.支付方式 == "微信" ? 微信 : 支付宝;

            gelm.ById<StateElm>("状态").Status = "正在激活";
            gelm.ById<StateElm>("状态").Visible = true;
            // Removes the image added by 创建支付二维码 and shows the status again, which that method
            // hid, now reading "正在激活".
            gelm.ById("二维码图片").Dispose();
        }

        void 创建支付二维码(string 支付方式, string url)
        {
            BarCode2D code = new BarCode2D(url);
            code.Encodeing = TYPE2D.Byte;		//TYPE2D取值： AlphaNumeric，Byte，Numeric
            code.ErrorCorrect = ErrorType.M;	//ErrorType取值： H, Q, M, L 
            code.barCodeSize = 6; // 线条尺寸
            code.codeVersion = 0; // 1~40
            Image img = code.Get_Image();

            var gelm = 支付方式 == "微信" ? 微信 : 支付宝;
            gelm.ById("状态").Visible = false;
            MetadataElm metadataElm = gelm.ById<MetadataElm>("二维码");
            ImageElm imageElm = gelm.Append<ImageElm>("image");

            // Copies every attribute of the "二维码" placeholder onto the new image, except that a
            // transform is replaced by x and y taken from its translation.
            foreach (var v in metadataElm.AttrNames)
            {
                if (v == "transform")
                {
                    imageElm.SetAttr("x", JvgElm.TransformHelper.TranslateX(metadataElm).ToString());
                    imageElm.SetAttr("y", JvgElm.TransformHelper.TranslateY(metadataElm).ToString());
                }
                else
                    imageElm.SetAttr(v, metadataElm.Attr(v));
            }

            // Set after the copy, so these override any copied id, width or height; the shown size
            // comes from the placeholder's ViewSize, while "Size" records the bitmap's pixel size
            // as "width,height".
            imageElm.SetAttr("id", "二维码图片");
            imageElm.SetAttr("width", metadataElm.ViewSize.Width.ToString());
            imageElm.SetAttr("height", metadataElm.ViewSize.Height.ToString());
            imageElm.SetAttr("Size", img.Width.ToString() + "," + img.Height.ToString());

            imageElm.Bmp = (Bitmap)img;
        }
        public void Close()
        {
            SetAttr("IsDialog", "F");

            Clear();

            if (sr == null)
                return;
            // Handlers are unhooked before Close and Dispose so this element's handlers are not
            // invoked by the old SrData afterward.
            sr.On扫码支付二维码-=sr_On扫码支付二维码;
            sr.On在线支付成功-= sr_On在线支付成功;
            sr.On在线激活成功-= sr_On在线激活成功;

            sr.Close();
            sr.Dispose();
        }
    }

    /// <summary>
    /// 条码生成
    /// </summary>
    public class BarCode2D
    {
        /// <summary>
        /// Only checked in Get_Image: any of the three TYPE2D values passes and other values throw.
        /// </summary>
        public TYPE2D Encodeing;
        public ErrorType ErrorCorrect;
        /// <summary>
        /// Pixels per QR module passed to GetGraphic; the defaults 1 and 8 apply unless the caller
        /// sets them, as ActivateElm does with 6 and 0.
        /// </summary>
        public int barCodeSize = 1;
        public int codeVersion = 8;
        string strTm;

        /// <summary>
        /// 输入内容，必填！
        /// </summary>
        /// <param name="tiaoMaText">输入内容</param>
        public BarCode2D(string tiaoMaText)
        {
            strTm = tiaoMaText;
        }

        /// <summary>
        /// 获取图形方式的条码
        /// </summary>
        /// <returns>图形对象</returns>
        public System.Drawing.Image Get_Image()
        {
            // 编码方式由 QRCoder 按内容选择(BYTE能支持中文)
            switch (Encodeing)
            {
                case TYPE2D.Byte:   //字符 开销太大
                case TYPE2D.AlphaNumeric:   //网址
                case TYPE2D.Numeric:
                    break;
                default:
                    throw new Exception("条码类型输入错误");
            }
            // 错误效验、错误更正(有4个等级)
            QRCodeGenerator.ECCLevel ecc;
            // Maps ErrorType one-to-one onto QRCoder's ECC levels; an undefined value throws.
            switch (ErrorCorrect)
            {
                case ErrorType.H: ecc = QRCodeGenerator.ECCLevel.H; break;
                case ErrorType.L: ecc = QRCodeGenerator.ECCLevel.L; break;
                case ErrorType.M: ecc = QRCodeGenerator.ECCLevel.M; break;
                case ErrorType.Q: ecc = QRCodeGenerator.ECCLevel.Q; break;
                default:
                    throw new Exception("条码验证类型输入错误!");
            }
            //版本(设置为0时视字符串长度自动变化)
            var data = new QRCodeGenerator().CreateQrCode(strTm, ecc, false, false, QRCodeGenerator.EciMode.Utf8, codeVersion == 0 ? -1 : codeVersion);
            // 大小(值越大生成的二维码图片像素越高)
            return new QRCode(data).GetGraphic(barCodeSize);
        }
    }
}

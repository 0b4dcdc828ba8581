/*
 * Holds the image path the OCR window uses, starting as a resource-named file in the temp folder
 * and announcing changes through SetProperty.
 */
using System;

using FendeNo.Launcher;
using FendeNo.Mvvm;

namespace FendeNo.ViewModels
{
    public class OCRWindowVm : BindableBase
    {
        private String _ocrBmp = FileUtil.GetTmpFolder() + @"\" + Views.Strings.GetResourceValue("DefaultSaveName");
        public String ocrBmp 
        {
            get { return _ocrBmp; }
            set { SetProperty(ref _ocrBmp, value, "ocrBmp"); }
        }

        public OCRWindowVm()
        {
        }
    }
}

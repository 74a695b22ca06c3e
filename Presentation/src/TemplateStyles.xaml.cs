using System.Windows;
using System.Windows.Controls;

namespace ValbeVio.Presentation
{
    /// <summary>
    /// 스타일들을 합친다.
    /// </summary>
    public partial class TemplateStyles : ResourceDictionary
    {
        /// <summary>
        /// Any dictionaries or styles it merges must be added by callers or markup, since the
        /// constructor adds nothing beyond the base ResourceDictionary.
        /// </summary>
        public TemplateStyles() : base()
        {
        }
    } // end class TemplateStyles
} // end namespace Presentation

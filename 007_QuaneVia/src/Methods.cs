/*
 * Restyles WPF captions by their runtime type: one helper marks a caption as required by bolding
 * it and prefixing "* ", the other shades its background to show whether it is enabled. Both take
 * an object, handle only TextBlock and Label, and leave any other type untouched; they share no
 * state.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Web.UI.WebControls;
using System.Windows;
using System.Web;

namespace QuaneVia
{
    public class Methods
    {
        public static void setCampoObrigatorio(bool obrigatorio, Object obj)
        {
            if (obj is TextBlock)
            {
                // Every "*" is removed and the text trimmed before the prefix is added, so
                // repeated calls stay stable: "* Nome" becomes "Nome", then "* Nome" again, never
                // "* * Nome". Asterisks inside the text are removed too.
                if (obrigatorio == true)
                {
                    ((TextBlock)obj).FontWeight = FontWeights.ExtraBold;
                    ((TextBlock)obj).Text = ((TextBlock)obj).Text.Replace("*", "").Trim();
                    ((TextBlock)obj).Text = "* " + ((TextBlock)obj).Text;
                }
                else
                {
                    ((TextBlock)obj).FontWeight = FontWeights.Normal;
                    ((TextBlock)obj).Text = ((TextBlock)obj).Text.Replace("*", "").Trim();
                }
            }
            else if (obj is System.Windows.Controls.Label)
            { 
                // Content is reached through dynamic, so Replace and Trim bind at runtime to
                // whatever the content object actually is; string content gets the same edit as
                // TextBlock text.
                if (obrigatorio == true)
                {
                    ((System.Windows.Controls.Label)obj).FontWeight = FontWeights.ExtraBold;
                    ((dynamic)obj).Content = ((dynamic)obj).Content.Replace("*", "").Trim();
                    ((dynamic)obj).Content = "* " + ((dynamic)obj).Content;
                }
                else
                {
                    ((System.Windows.Controls.Label)obj).FontWeight = FontWeights.Normal;
                    ((dynamic)obj).Content = ((dynamic)obj).Content.Replace("*", "").Trim();
                }

            }
        }

        public static void setLabelState(bool enabled, Object obj)
        {
            if (obj is TextBlock)
            {
                // Only the background changes for a TextBlock: white when enabled, light grey
                // otherwise.
                if (enabled == true)
                {
                    ((TextBlock)obj).Background = Brushes.White;
                }
                else
                {
                    ((TextBlock)obj).Background = Brushes.LightGray;
                }
            }
            else if (obj is System.Windows.Controls.Label)
            {
                // IsEnabled is set along with the background colour here, so this branch also
                // changes whether the control is enabled.
                if (enabled == true)
                {
                    ((dynamic)obj).Background = (SolidColorBrush)Brushes.White;
                    ((dynamic)obj).IsEnabled = true;
                }
                else
                {
                    ((dynamic)obj).Background = (SolidColorBrush)Brushes.LightGray;
                    ((dynamic)obj).IsEnabled = false;
                }
            }
        }

    }

}

/*
 * Binds one TextBlock at a time to a system text input dialog. BeginTextInput binds the block,
 * raises BeginTextEvent and opens the dialog. Update must be polled to see when the dialog
 * finishes, and End raises EndTextEvent, disposes the dialog and clears the binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.UI;
using Sce.PlayStation.Core.Environment;

namespace System.Windows
{
    public class InputTextTyper
    {
        public TextBlock TextBind;

        public event OnBeginTextInput BeginTextEvent;
        public event OnEndTextInput EndTextEvent;

        public void BeginTextInput(TextBlock textblock)
        {
            // Starting again ends the current session first, so EndTextEvent fires for the
            // previous block before BeginTextEvent fires for the new one.
            if (TextBind != null) End();

            TextBind = textblock;

            if (BeginTextEvent != null)
            {
                BeginTextEvent(textblock);
            }

            // The dialog opens empty rather than with the block's current text.
            if (dialog == null)
            {
                dialog = new TextInputDialog();
                dialog.Text = String.Empty;

                dialog.Open();
            }
        }


        public void End()
        {
            if (EndTextEvent != null)
            {
                EndTextEvent(TextBind);
            }

            if (dialog != null)
            {
                dialog.Dispose();
                dialog = null;
            }

            TextBind = null;
        }


        TextInputDialog dialog;

        public void Update()
        {
            if (dialog != null)
            {
                if (dialog.State == Sce.PlayStation.Core.Environment.CommonDialogState.Finished)
                {
                    // Only an OK result copies the text into the block; any finished dialog ends
                    // the session.
                    if (dialog.Result == Sce.PlayStation.Core.Environment.CommonDialogResult.OK)
                    {
                        if (TextBind != null)
                        {
                            TextBind.Text = dialog.Text;
                        }
                    }

                    End();
                }
            }
        }
    }
}

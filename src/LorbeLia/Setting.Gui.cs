/*
 * Creates or refreshes the add-in's command bar in the VBA editor and three entries on the
 * editor's code window context menu, all wired to one click handler. Each button is found by its
 * tag or newly added, then captioned through Translate with the German text as fallback. It is
 * recorded in _lstButtons, which is emptied first so a second run does not list a button twice.
 */
using System;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;

namespace LorbeLia
{
    public partial class Setting
    {
        /// <summary>
        /// Builds the add-in's toolbar in the VBA editor and its entries on the code window's
        /// context menu. Buttons that are already there are reused, so it can run again.
        /// </summary>
        private void SetupGuiInternal()
        {
            LogEvent("Setup VBE GUI...", false);

            _lstButtons.Clear();

            // An existing bar of that name is reused instead of adding a second bar with the same
            // name.
            CommandBar addInBar = ZallaFen.NetOfficeHelpers.BarExists(this, AddInBarName) ? VBE.CommandBars[AddInBarName] : VBE.CommandBars.Add(AddInBarName);

            AddBarButton(addInBar, "VBE_BarButton_SDOpenAI_Chat", "OpenAI Chat");
            AddBarButton(addInBar, "VBE_BarButton_Explain_Code", "Code erklären");
            AddBarButton(addInBar, "VBE_BarButton_Complete_Code", "Code vervollständigen");
            AddBarButton(addInBar, "VBE_BarButton_Optimize_Code", "Code optimieren");
            AddBarButton(addInBar, "VBE_BarButton_VBAModule_Inspector", "Modul Inspektor");
            AddBarButton(addInBar, "VBE_BarButton_Open_CodeWindow", "Code Fenster");
            AddBarButton(addInBar, "VBE_BarButton_SDOpenAI_Settings", "Einstellungen");
            AddBarButton(addInBar, "VBE_BarButton_Import_VBA_Classes", "VBA Klassen importieren");
            addInBar.Visible = true;

            // Without the built-in "Code Window" menu, only the toolbar gets buttons.
            CommandBar contextMenu = VBE.CommandBars["Code Window"];
            if (contextMenu != null)
            {
                AddBarButton(contextMenu, "VBE_ContextMenu_BarButton_Explain_Code", "Code erklären");
                AddBarButton(contextMenu, "VBE_ContextMenu_BarButton_Complete_Code", "Code vervollständigen");
                AddBarButton(contextMenu, "VBE_ContextMenu_BarButton_Optimize_Code", "Code optimieren");
            }

            LogEvent("Setup VBE GUI - End", true);
        }

        private void AddBarButton(CommandBar bar, string sTag, string sCaption)
        {
            // The lookup is by tag, so every tag must be unique. With a shared tag, a later call
            // would reuse the first button and overwrite its caption.
            CommandBarControl control = bar.FindControl(MsoControlType.msoControlButton, Type.Missing, sTag);
            if (control == null)
            {
                control = bar.Controls.Add(MsoControlType.msoControlButton);
            }

            CommandBarButton button = new CommandBarButton(control, control.UnderlyingObject);
            button.Caption = Translate(sTag, sCaption);
            // Writing the tag back is what lets the next run find this same button.
            button.Tag = sTag;
            button.Style = MsoButtonStyle.msoButtonCaption;

            // A reused button may still carry the handler from an earlier run.
            button.ClickEvent -= _barBtn_ClickEvent;
            // Removing first and then adding leaves exactly one subscription, whether the button
            // is new or reused.
            button.ClickEvent += _barBtn_ClickEvent;

            _lstButtons.Add(button);
        }
    }
}

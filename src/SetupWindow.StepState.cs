namespace App.Media
{
    public sealed partial class SetupWindow
    {
        private sealed partial class StepState
        {
            /// <summary>
            /// Next is enabled while the item list has a selection.
            /// </summary>
            public void SetNextEnabled(bool enabled)
            {
                this.owner.nextButton.IsEnabled = enabled;
            }

            /// <summary>
            /// Next on step 2: the selected item is confirmed in ItemDetailWindow before the
            /// capacity check starts; a cancel stays on the list.
            /// </summary>
            public void ConfirmSelection()
            {
                MediaItem item = this.listControl.SelectedItem;
                ItemDetailWindow dialog = new ItemDetailWindow(item) { Owner = this.owner };
                dialog.ShowDialog();
                if (dialog.GetDialogResult())
                {
                    this.owner.selectedItem = item;
                    this.owner.ShowCapacityCheck();
                }
            }
        }
    }
}

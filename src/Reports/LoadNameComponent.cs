/*
 * One selectable part of a load label, with a fixed key and display name and an IsSelected flag
 * that stays writable so a list can toggle it.
 */
namespace teltaVik.Reports
{
    /// <summary>
    /// Wählbarer Bestandteil der Anlagenbeschriftung (z.B. Stromkreisnummer)
    /// </summary>
    public class LoadNameComponent
    {
        public LoadNameComponent(string key, string displayName, bool isSelected)
        {
            Key = key;
            DisplayName = displayName;
            IsSelected = isSelected;
        }

        public string Key { get; }
        public string DisplayName { get; }
        public bool IsSelected { get; set; }
    }
}

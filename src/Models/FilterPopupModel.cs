namespace DebtCollectionApp.Models
{
    /// <summary>
    /// A row of the filter popup; two rows with one Id are the same row.
    /// </summary>
    public class FilterPopupModel
    {
        public FilterPopupModel(string title, int id, string subTitle = null, string description = null, int index = 0, int tax = 0, string gpsLocation = null)
        {
            Title = title;
            Id = id;
            Tax = tax;
            GPSLocation = gpsLocation;
        }

        public string Title { get; set; }
        public int Id { get; set; }
        public int Tax { get; set; }
        public string GPSLocation { get; set; }

        public override bool Equals(object obj) => obj is FilterPopupModel other && other.Id == Id;

        public override int GetHashCode() => Id;
    }
}

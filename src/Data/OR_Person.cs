namespace HH.Project.Data
{
    /// <summary>
    /// 人员
    /// </summary>
    public class OR_Person
    {
        public decimal Id { get; set; }

        public string PsnNum { get; set; }

        public string Name { get; set; }

        public string HeadUrl { get; set; }
    }
}

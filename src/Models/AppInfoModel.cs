namespace OBMETIAModel
{
    public class AppInfoModel
    {
        public bool IsForce { get; set; }
    }
}

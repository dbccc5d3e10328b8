namespace QUINModel
{
    public class FirmwareVersionModel
    {
        public bool IsUpdate { get; set; }
    }
}

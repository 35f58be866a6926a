namespace PELSAVEL.TopCoins
{
    public class category
    {
        public string id = string.Empty;
        public string name = string.Empty;

        // The category checklist shows each item through ToString.
        public override string ToString()
        {
            return name;
        }
    }
}

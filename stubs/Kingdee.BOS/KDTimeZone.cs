// Stand-in for the Kingdee BOS platform: a time zone (a row of T_BAS_TIMEZONE).
namespace Kingdee.BOS
{
    public class KDTimeZone
    {
        public long Id { get; set; }

        public string Number { get; set; }

        public string StandardName { get; set; }
    }
}

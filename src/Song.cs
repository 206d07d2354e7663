/*
 * Defines the enums the CSV codes map to, and Song, which holds one parsed row plus two fields
 * that scoring rewrites.
 */
namespace SetListGenerator
{
    /// <summary>
    /// Parsing never produces NONE.
    /// </summary>
    public enum VocalAssignment { VOCALASSIGNMENT_NONE, VOCALASSIGNMENT_PRIMARY, VOCALASSIGNMENT_SECONDARY, VOCALASSIGNMENT_UNKNOWN };
    public enum GuitarAssignment { GUITARASSIGNMENT_STRAT, GUITARASSIGNMENT_HEAVY, GUITARASSIGNMENT_ANY, GUITARASSIGNMENT_UNKNOWN };
    public enum BassTuning { BASSTUNING_D, BASSTUNING_E, BASSTUNING_ANY };
    public class Song
    {
        /// <summary>
        /// Set when scoring copies the previous song's guitar into an ANY song, so that the next
        /// scoring restores ANY.
        /// </summary>
        public bool guitarSelected = false;
        public string title;
        public VocalAssignment paulVox;
        public VocalAssignment emVox;
        public VocalAssignment connorVox;
        public bool drumIntro;
        public bool keysCanWait;
        public bool noKeysAtEnd;
        public bool guitarCanWait;
        public bool noGuitarAtEnd;
        public GuitarAssignment gtr;
        public BassTuning bassTuning;
        public bool noBassAtEnd;
        public bool bassCanWait;
        public double setOpenerBonus;
        public double setCloserBonus;
        public double firstFiveSongsBonus;
        public double lastThreeSongsBonus;
        public double firstSetBonus;
        public double secondSetBonus;
        public double lastSetBonus;
        /// <summary>
        /// Overwritten by every scoring pass, so it is meaningful only for the order scored last.
        /// </summary>
        public double score;
    }
}

/*
 * Declares the plugin's user settings as static config entries, and Bind creates or reads each one
 * from the BepInEx config file under a section, key, default and description. The fields stay null
 * until Bind runs, so any read of a .Value depends on Bind having been called first, which the
 * plugin's Awake does before loading assets or patching. Once bound, each entry holds the value
 * saved in the file, or the default when the file has none.
 */
using BepInEx.Configuration;

namespace DiversityRemastered
{
    public static class Configuration
    {
        /// <summary>
        /// Settings for the two added monsters; each bool decides whether that monster is
        /// registered and added to the levels at all.
        /// </summary>
        public static ConfigEntry<bool> watcher;
        public static ConfigEntry<bool> walker;
        public static ConfigEntry<float> walkerLurkTimeMultiplier;
        public static ConfigEntry<int> walkerContactAmount;
        public static ConfigEntry<float> watcherSlamMultiplier;

        /// <summary>
        /// Bracken settings. breakerChance here and hurtChance below are percentages, so the
        /// default 25 means a one-in-four chance, not a fraction between 0 and 1.
        /// </summary>
        public static ConfigEntry<bool> brakenRevamp;
        public static ConfigEntry<bool> brakenAnger;
        public static ConfigEntry<bool> chaseTriggerer;
        public static ConfigEntry<bool> brakenFlashight;
        public static ConfigEntry<float> brakenRange;
        public static ConfigEntry<float> breakerChance;
        public static ConfigEntry<float> brakenAngerTime;

        /// <summary>
        /// The slow amounts are fractions of speed: the default 0.5 means a hit monster loses half
        /// of its speed.
        /// </summary>
        public static ConfigEntry<bool> crawlerRevamp;
        public static ConfigEntry<float> crawlerSlowAmount;
        public static ConfigEntry<bool> spiderRevamp;
        public static ConfigEntry<float> spiderSlowAmount;
        public static ConfigEntry<bool> centipedeRevamp;
        public static ConfigEntry<int> clickAmount;
        public static ConfigEntry<float> hurtChance;
        public static ConfigEntry<float> interactRange;
        public static ConfigEntry<bool> dressGirlRevamp;
        public static ConfigEntry<bool> dressGirlIsolation;
        public static ConfigEntry<float> walkieTalkieFrequency;
        public static ConfigEntry<bool> hydrogeneRevamp;

        public static ConfigEntry<bool> speaker;
        public static ConfigEntry<float> stairsLengthMultiplier;

        /// <summary>
        /// Section and key together name each entry in the file, so changing either one makes that
        /// setting start over from its default and leaves the old saved value unread.
        /// </summary>
        public static void Bind(ConfigFile config)
        {
            watcher = config.Bind("Enemies", "Watcher", true, "Adds the Watcher to the levels.");
            walker = config.Bind("Enemies", "Walker", true, "Adds the Walker.");
            // The ranges written in these descriptions are only text: Bind is given no
            // acceptable-value range, so nothing here clamps a value read from the file.
            walkerLurkTimeMultiplier = config.Bind("Enemies", "WalkerLurkTimeMultiplier", 1f, "Multiplies how long the Walker lurks before it shows up (0.1 to 5).");
            walkerContactAmount = config.Bind("Enemies", "WalkerContactAmount", 3, "Touches before the Walker's next chase is aggressive (0 to 5).");
            watcherSlamMultiplier = config.Bind("Enemies", "WatcherSlamMultiplier", 1f, "Multiplies how many times the Watcher slams its prey (1 to 2).");

            brakenRevamp = config.Bind("Bracken", "BrackenRevamp", true, "Reworks the Bracken.");
            brakenAnger = config.Bind("Bracken", "BrackenAnger", true, "Switching the breaker box near a Bracken angers it.");
            chaseTriggerer = config.Bind("Bracken", "ChaseTriggerer", true, "A fully angered Bracken chases the player who angered it.");
            brakenFlashight = config.Bind("Bracken", "BrackenFlashlight", true, "Flashlights dim near the Bracken.");
            brakenRange = config.Bind("Bracken", "BrackenRange", 15f, "Range in which the Bracken flickers lights, turns off radar boosters and haunts players.");
            breakerChance = config.Bind("Bracken", "BreakerChance", 25f, "Percent chance, every 200 seconds, that a Bracken turns the breakers off.");
            brakenAngerTime = config.Bind("Bracken", "BrackenAngerTime", 20f, "Seconds a fully angered Bracken stays angry.");

            crawlerRevamp = config.Bind("Crawler", "CrawlerRevamp", true, "Hitting a Crawler slows it down.");
            crawlerSlowAmount = config.Bind("Crawler", "CrawlerSlowAmount", 0.5f, "Fraction of its speed a hit Crawler loses.");
            spiderRevamp = config.Bind("Spider", "SpiderRevamp", true, "Hitting a Spider slows it down.");
            spiderSlowAmount = config.Bind("Spider", "SpiderSlowAmount", 0.5f, "Fraction of its speed a hit Spider loses.");
            centipedeRevamp = config.Bind("Centipede", "CentipedeRevamp", true, "Players can free themselves from a Centipede.");
            clickAmount = config.Bind("Centipede", "ClickAmount", 10, "Interactions needed to get a Centipede off a head.");
            hurtChance = config.Bind("Centipede", "HurtChance", 25f, "Percent chance that each interaction deals 5 damage.");
            interactRange = config.Bind("Centipede", "InteractRange", 3f, "Range in which a player can free a head or break out of a door.");
            dressGirlRevamp = config.Bind("Dress Girl", "DressGirlRevamp", true, "Reworks the Dress Girl.");
            dressGirlIsolation = config.Bind("Dress Girl", "DressGirlIsolation", true, "A chased player is isolated from the others.");
            walkieTalkieFrequency = config.Bind("Dress Girl", "WalkieTalkieFrequency", 1f, "Multiplies the wait between voices on walkie-talkies.");
            hydrogeneRevamp = config.Bind("Hydrogene", "HydrogeneRevamp", true, "Hydrogenes pull the props they touched.");

            speaker = config.Bind("Misc", "Speaker", true, "Replaces the ship speaker's lines.");
            stairsLengthMultiplier = config.Bind("Misc", "StairsLengthMultiplier", 1f, "Multiplies the length of the stairs (0.25 to 2).");
        }
    }
}

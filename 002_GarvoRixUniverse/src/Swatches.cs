/*
 * Holds the game's shared colours as static readonly Rgb values: loose constants on the outer
 * class, and themed groups in nested static classes that callers reach as Swatches.Group.Name.
 * Each value is built either from three float channels, all between 0 and 1 here, or through
 * Rgb.FromHsv with three double arguments. Array fields hold small repertoires of colours to
 * choose or cycle from. Static initializers run in textual order, so an outer field that reads
 * another outer field must be declared after it. Nested groups may read outer fields, as
 * ShutterColours reads Wood and SailColours reads Hay, because that read first runs the outer
 * class's initializer.
 */
namespace GarvoRix.Universe;

/// <summary>
/// Named palette constants shared across the engine. Add new swatches here instead of
/// inlining RGB tuples so the game stays visually consistent, and rename later without
/// chasing magic numbers across every renderer.
/// </summary>
public static class Swatches
{
    /// <summary>Warm window-glow yellow shared by street lamps, library windows and most ambience.</summary>
    public static readonly Rgb WindowLight = new(1f, 0.8f, 0.4f);

    /// <summary>Warmer campfire-orange used for fires, the Gypsy camp and kin ambience.</summary>
    public static readonly Rgb Firelight = new(1f, 0.7f, 0.3f);

    /// <summary>Deeper amber used behind fire hearts (halos, coals).</summary>
    public static readonly Rgb FireGlow = new(1f, 0.6f, 0.25f);

    /// <summary>Warm lantern-lit glow (stronger and rosier than WindowLight).</summary>
    public static readonly Rgb LampGlass = new(1f, 0.82f, 0.45f);

    /// <summary>Soft candle/lamp yellow used by interior ambience (single candles, tents).</summary>
    public static readonly Rgb Candlelight = new(1f, 0.8f, 0.45f);

    /// <summary>Bright flame yellow used by torches, braziers and the tent heater.</summary>
    public static readonly Rgb Flame = new(1f, 0.75f, 0.4f);

    /// <summary>Gas-light yellow used for shop windows and market lanterns.</summary>
    public static readonly Rgb GasLight = new(1f, 0.78f, 0.4f);

    /// <summary>Warm shop-interior yellow (through shutters and the upstairs window of a shop).</summary>
    public static readonly Rgb ShopLight = new(1f, 0.8f, 0.5f);

    /// <summary>Slate-grey glass of opaque shop windows and shutters.</summary>
    public static readonly Rgb SlateGlass = new(0.3f, 0.35f, 0.4f);

    /// <summary>Blue-grey glass used by the Gypsy camp intro hut.</summary>
    public static readonly Rgb BlueGlass = new(0.3f, 0.35f, 0.45f);

    /// <summary>Brass-yellow for metal hardware (clasps, hinges, bindings, rails, pans).</summary>
    public static readonly Rgb Brass = new(0.8f, 0.62f, 0.28f);

    /// <summary>Copper/rust-brown used for pipes and boilers.</summary>
    public static readonly Rgb Copper = new(0.72f, 0.4f, 0.22f);

    /// <summary>Oxidised green used for copper caps and domes.</summary>
    public static readonly Rgb Verdigris = new(0.35f, 0.62f, 0.52f);

    /// <summary>Dark iron used for the forge, grates and anvils.</summary>
    public static readonly Rgb Iron = new(0.22f, 0.2f, 0.2f);

    /// <summary>Warm wood tone used for beams, doors, trunks and boats.</summary>
    public static readonly Rgb Wood = new(0.4f, 0.28f, 0.16f);

    /// <summary>A darker wood used for collars, barrel staves and ship hulls.</summary>
    public static readonly Rgb DarkWood = new(0.35f, 0.24f, 0.15f);

    /// <summary>Chocolate brown of ploughed furrows and roads.</summary>
    public static readonly Rgb PloughedEarth = new(0.45f, 0.32f, 0.22f);

    /// <summary>Golden straw tone used for hay and straw.</summary>
    public static readonly Rgb Hay = new(0.85f, 0.7f, 0.35f);

    /// <summary>Cream bone colour shared by skulls and rib tips.</summary>
    public static readonly Rgb Bone = new(0.9f, 0.88f, 0.8f);

    /// <summary>Near-black soot tone.</summary>
    public static readonly Rgb Soot = new(0.12f, 0.1f, 0.1f);

    /// <summary>Neutral mid-grey.</summary>
    public static readonly Rgb MidGrey = new(0.5f, 0.5f, 0.5f);

    /// <summary>Near-black abyssal depths of the Desolation.</summary>
    public static readonly Rgb Abyss = new(0.02f, 0.03f, 0.05f);

    /// <summary>Hot vermilion used for the Vermilion Gate marker.</summary>
    public static readonly Rgb Vermilion = new(0.78f, 0.2f, 0.12f);

    /// <summary>Near-black asphalt tone.</summary>
    public static readonly Rgb Asphalt = new(0.05f, 0.05f, 0.07f);

    /// <summary>Pale white-grey road paint and rail-top tone.</summary>
    public static readonly Rgb RoadPaint = new(0.75f, 0.75f, 0.78f);

    /// <summary>Steel-blue deep water tone shared by the Aqueduct channel and Chapel basin.</summary>
    public static readonly Rgb DeepWater = new(0.1f, 0.3f, 0.45f);

    /// <summary>Pale blue-white glacial frost.</summary>
    public static readonly Rgb Ice = Rgb.FromHsv(0.55, 0.18, 0.85);

    /// <summary>Near-white cold snow sheen.</summary>
    public static readonly Rgb ColdWhite = new(0.9f, 0.95f, 1f);

    /// <summary>Bright seabird plumage white.</summary>
    public static readonly Rgb Seabird = new(0.95f, 0.95f, 0.97f);

    /// <summary>Hot orange lava tone.</summary>
    public static readonly Rgb Lava = Rgb.FromHsv(0.06, 0.95, 1.0);

    /// <summary>Brighter, whiter core of fresh lava flows.</summary>
    public static readonly Rgb HotLava = Rgb.FromHsv(0.12, 0.7, 1.0);

    /// <summary>Dark brown crust layering over cold lava rock.</summary>
    public static readonly Rgb LavaCrust = new(0.15f, 0.08f, 0.07f);

    /// <summary>Near-black glassy obsidian.</summary>
    public static readonly Rgb Obsidian = new(0.09f, 0.08f, 0.11f);

    /// <summary>Bright red-orange forge ember.</summary>
    public static readonly Rgb Ember = new(1f, 0.34f, 0.1f);

    /// <summary>Luminous tech-cyan (lab counter, crystalline edge glow).</summary>
    public static readonly Rgb MagicCyan = Rgb.FromHsv(0.55, 0.6, 1.0);

    /// <summary>Ambience particle tints.</summary>
    public static class Ambience
    {
        /// <summary>General warm firefly/mote glow.</summary>
        public static readonly Rgb MoteGlow = Rgb.FromHsv(0.16, 0.6, 1.0);

        /// <summary>Yellow-green firefly flash (mushroom grotto, spring green sites).</summary>
        public static readonly Rgb FireflyGlow = new(0.85f, 1f, 0.45f);
    }

    /// <summary>Amber Spire tavern barrels.</summary>
    public static class Amphora
    {
        /// <summary>Seagrass/algae on ancient pottery barrels (Sunken Realm, Amber Spire).</summary>
        public static readonly Rgb Algae = new(0.42f, 0.5f, 0.36f);

        /// <summary>Barnacle/chalk crust on pottery barrels.</summary>
        public static readonly Rgb PaleCrust = new(0.86f, 0.84f, 0.76f);
    }

    /// <summary>Deep-sea anemone palette (generic coral/sea greenery).</summary>
    public static class Anemone
    {
        /// <summary>Pink, violet, sea-green, amber anemone tentacle tints.</summary>
        public static readonly Rgb[] Colours =
        [
            Rgb.FromHsv(0.92, 0.45, 0.95), Rgb.FromHsv(0.78, 0.4, 0.9), Rgb.FromHsv(0.47, 0.45, 0.85), Rgb.FromHsv(0.06, 0.55, 0.95),
        ];

        /// <summary>Pale pink stone tint of the fallen citadel column.</summary>
        public static readonly Rgb ColumnTint = new(0.85f, 0.75f, 0.7f);
    }

    /// <summary>Rope-bridge plank/rope materials.</summary>
    public static class Bridges
    {
        /// <summary>Plank rope rails and knots.</summary>
        public static readonly Rgb Rope = new(0.35f, 0.26f, 0.16f);

        /// <summary>Weathered rope-bridge plank surface.</summary>
        public static readonly Rgb Plank = new(0.55f, 0.4f, 0.25f);

        /// <summary>Stout timber of a hanging bridge's anchoring posts.</summary>
        public static readonly Rgb PostWood = new(0.42f, 0.3f, 0.2f);

        /// <summary>Mossy stone of the cliff points a rope bridge spans.</summary>
        public static readonly Rgb Stone = new(0.7f, 0.62f, 0.5f);

        /// <summary>Hanging-bridge rails and splays.</summary>
        public static readonly Rgb HangingRope = new(0.38f, 0.29f, 0.18f);

        /// <summary>Hanging-bridge boards.</summary>
        public static readonly Rgb HangingPlank = new(0.52f, 0.38f, 0.24f);
    }

    /// <summary>Building trim and window colours.</summary>
    public static class Buildings
    {
        /// <summary>Gilded poster gold.</summary>
        public static readonly Rgb Gilt = new(0.95f, 0.78f, 0.3f);

        /// <summary>Lamplit building windows/shutters.</summary>
        public static readonly Rgb LitWindow = Rgb.FromHsv(0.12, 0.55, 1.0);
    }

    /// <summary>The Kingdom's castles-in-the-clouds.</summary>
    public static class Castles
    {
        /// <summary>Deep royal-blue roof slate.</summary>
        public static readonly Rgb BlueRoof = Rgb.FromHsv(0.65, 0.5, 0.5);

        /// <summary>Gold spire finials.</summary>
        public static readonly Rgb Finial = new(0.95f, 0.75f, 0.3f);

        /// <summary>Lamplit castle windows and the Star Gate banners.</summary>
        public static readonly Rgb WindowGlow = new(1f, 0.78f, 0.38f);

        /// <summary>Faded, hazy roof tone of a castle on a distant cloud.</summary>
        public static readonly Rgb DistantRoof = Rgb.FromHsv(0.0, 0.4, 0.5);
    }

    /// <summary>Classical style statue details.</summary>
    public static class Classical
    {
        /// <summary>Warm lamp-glass glow of classical street lamps and spires.</summary>
        public static readonly Rgb LampGlow = new(1f, 0.78f, 0.45f);
    }

    /// <summary>Cottage facade and roof materials.</summary>
    public static class Cottage
    {
        /// <summary>Cream, white, ochre, rose and grey plaster wall tones.</summary>
        public static readonly Rgb[] Plasters =
        [
            new(0.88f, 0.82f, 0.68f), new(0.92f, 0.9f, 0.85f), new(0.85f, 0.7f, 0.45f),
            new(0.86f, 0.68f, 0.62f), new(0.7f, 0.72f, 0.7f),
        ];

        /// <summary>Green, blue, red and wood shutter tones.</summary>
        public static readonly Rgb[] ShutterColours =
        [
            new(0.2f, 0.4f, 0.3f), new(0.25f, 0.35f, 0.55f), new(0.55f, 0.2f, 0.18f), Wood,
        ];

        /// <summary>Weathered thatch amber.</summary>
        public static readonly Rgb Thatch = new(0.72f, 0.58f, 0.3f);

        /// <summary>Slate roof tile grey.</summary>
        public static readonly Rgb Slate = new(0.32f, 0.35f, 0.42f);

        /// <summary>Dark timber of the exposed frame beams.</summary>
        public static readonly Rgb Beam = new(0.3f, 0.2f, 0.12f);

        /// <summary>Lightly weathered wooden shutter/flower-box timber.</summary>
        public static readonly Rgb Woodwork = new(0.4f, 0.26f, 0.15f);

        /// <summary>Soft grey cottage chimney smoke.</summary>
        public static readonly Rgb Smoke = new(0.82f, 0.82f, 0.84f);

        /// <summary>Dark door frame panel.</summary>
        public static readonly Rgb Frame = new(0.3f, 0.22f, 0.15f);
    }

    /// <summary>Lamb/sheep/bird creature materials.</summary>
    public static class Creatures
    {
        /// <summary>Pale fleece cream.</summary>
        public static readonly Rgb Wool = new(0.92f, 0.9f, 0.84f);

        /// <summary>Pink ewe belly and lamb cheek.</summary>
        public static readonly Rgb Belly = new(0.98f, 0.86f, 0.8f);
    }

    /// <summary>Desolation cyan rune-crystal glow.</summary>
    public static class Crystals
    {
        /// <summary>Bright rune-crystal cyan.</summary>
        public static readonly Rgb CrystalCyan = Rgb.FromHsv(0.55, 0.5, 1.0);

        /// <summary>Cracked black rune-crystal tint of the Desolation soil.</summary>
        public static readonly Rgb Void = new(0.02f, 0.02f, 0.04f);
    }

    /// <summary>Desolation fallen-god macrofauna marble.</summary>
    public static class FallenArms
    {
        /// <summary>Weathered white marble of toppled god-statuary.</summary>
        public static readonly Rgb Marble = new(0.93f, 0.91f, 0.86f);

        /// <summary>Faded gold-red dynastic banding of ancient marble.</summary>
        public static readonly Rgb Crest = new(0.62f, 0.3f, 0.24f);
    }

    /// <summary>Rural meadow field-plant and clover petal tints.</summary>
    public static class FieldPlants
    {
        /// <summary>Frost/dead winter-grass soil blades.</summary>
        public static readonly Rgb WinterGrass = new(0.6f, 0.56f, 0.46f);

        /// <summary>Winter-bare scattered flower stems.</summary>
        public static readonly Rgb DryStem = new(0.55f, 0.48f, 0.3f);

        /// <summary>Autumn bunch-grass straw stems.</summary>
        public static readonly Rgb Straw = new(0.68f, 0.58f, 0.36f);

        /// <summary>Winter sword-grass blades.</summary>
        public static readonly Rgb DryBlade = new(0.75f, 0.72f, 0.35f);

        /// <summary>Autumn sheaf-straw tint.</summary>
        public static readonly Rgb PaleStraw = new(0.7f, 0.6f, 0.38f);

        /// <summary>White daisy petals.</summary>
        public static readonly Rgb Petal = new(0.97f, 0.96f, 0.9f);

        /// <summary>Daisy centre disc.</summary>
        public static readonly Rgb FlowerHeart = new(1f, 0.72f, 0.12f);

        /// <summary>Daisy pollen-dot eyes.</summary>
        public static readonly Rgb FlowerEye = new(1f, 0.75f, 0.15f);

        /// <summary>Yellow buttercup petals.</summary>
        public static readonly Rgb Buttercup = new(1f, 0.85f, 0.1f);

        /// <summary>Buttercup gloss highlight stripe.</summary>
        public static readonly Rgb ButtercupShine = new(1f, 0.97f, 0.6f);

        /// <summary>Autumn seed head tint.</summary>
        public static readonly Rgb Seed = new(0.78f, 0.68f, 0.45f);
    }

    /// <summary>Floating-island skyrock tints.</summary>
    public static class FloatingRock
    {
        /// <summary>Warm ochre sandstone outcroppings.</summary>
        public static readonly Rgb Ochre = new(0.62f, 0.48f, 0.3f);

        /// <summary>Cool slate-grey shale outcroppings.</summary>
        public static readonly Rgb Slate = new(0.4f, 0.42f, 0.46f);
    }

    /// <summary>Forest flora colours.</summary>
    public static class Flora
    {
        /// <summary>Bark brown of the blossom tree's painted trunk.</summary>
        public static readonly Rgb Bark = new(0.36f, 0.24f, 0.15f);

        /// <summary>Dark bark of the city blossom trees.</summary>
        public static readonly Rgb BlossomTreeBark = new(0.25f, 0.18f, 0.16f);
    }

    /// <summary>Mushroom Grotto fungus caps and stems.</summary>
    public static class Fungi
    {
        /// <summary>Cream toadstool capsule stems.</summary>
        public static readonly Rgb ToadstoolStem = new(0.9f, 0.86f, 0.75f);

        /// <summary>Pale bulging giant-cap stems.</summary>
        public static readonly Rgb GlowCapStem = new(0.85f, 0.85f, 0.8f);
    }

    /// <summary>Around-the-world palm and vine tints.</summary>
    public static class JunglePlants
    {
        /// <summary>Segmented palm trunk.</summary>
        public static readonly Rgb PalmBark = new(0.45f, 0.35f, 0.25f);

        /// <summary>Frond leaf.</summary>
        public static readonly Rgb PalmLeaves = new(0.24f, 0.42f, 0.18f);

        /// <summary>Pendant date clusters.</summary>
        public static readonly Rgb Dates = new(0.6f, 0.38f, 0.12f);

        /// <summary>Twisting hanging-vine stem.</summary>
        public static readonly Rgb LianaStem = new(0.32f, 0.27f, 0.18f);

        /// <summary>Grey-olive bark of the Wizard Meadow ancient tree.</summary>
        public static readonly Rgb TreeBark = new(0.44f, 0.42f, 0.37f);
    }

    /// <summary>Beacon House tints.</summary>
    public static class Lighthouse
    {
        /// <summary>Warm beam-lamp glow.</summary>
        public static readonly Rgb LampLight = new(1f, 0.9f, 0.6f);

        /// <summary>Crisp white tower shaft.</summary>
        public static readonly Rgb TowerWhite = new(0.95f, 0.94f, 0.9f);

        /// <summary>Dark iron lantern-room housing.</summary>
        public static readonly Rgb LanternPane = new(0.12f, 0.14f, 0.18f);

        /// <summary>Blue-teal glass between lantern ribs.</summary>
        public static readonly Rgb LanternGlass = new(0.18f, 0.24f, 0.3f);

        /// <summary>Warm cream keeper-house walls.</summary>
        public static readonly Rgb HouseWall = new(0.94f, 0.93f, 0.88f);

        /// <summary>Rust-red gabled keeper-house roof.</summary>
        public static readonly Rgb HouseRoof = new(0.62f, 0.2f, 0.16f);

        /// <summary>Dark glass panes of the keeper's house.</summary>
        public static readonly Rgb HousePane = new(0.14f, 0.16f, 0.2f);
    }

    /// <summary>The Beacon House's sweeping warm beam.</summary>
    public static class LighthouseBeam
    {
        /// <summary>Soft warm beam cone colour.</summary>
        public static readonly Rgb Beam = new(1f, 0.95f, 0.78f);
    }

    /// <summary>Street lamps, torches and portal stones.</summary>
    public static class Lights
    {
        /// <summary>Smoked, cool-grey lamp glass when a building is dark.</summary>
        public static readonly Rgb UnlitLampGlass = new(0.7f, 0.7f, 0.6f);

        /// <summary>Near-black torch pole tone.</summary>
        public static readonly Rgb TorchPole = new(0.15f, 0.1f, 0.08f);
    }

    /// <summary>Monument markings.</summary>
    public static class Monuments
    {
        /// <summary>Ancient green stone moss of recovered ruins (aqueduct, temples, volcano walls).</summary>
        public static readonly Rgb Moss = new(0.42f, 0.55f, 0.22f);

        /// <summary>Aged rust/honey lichen on sunken stone.</summary>
        public static readonly Rgb Lichen = new(0.8f, 0.5f, 0.2f);
    }

    /// <summary>The Data Haven's neon city tints.</summary>
    public static class Neon
    {
        /// <summary>Warm sodium street-lamp glow at the doorway.</summary>
        public static readonly Rgb StreetLamp = new(1f, 1f, 0.85f);

        /// <summary>Magenta, cyan, violet, green and orange neon signs.</summary>
        public static readonly Rgb[] Colors =
        [
            new(1f, 0.25f, 0.7f), new(0.2f, 0.95f, 1f), new(0.7f, 0.35f, 1f), new(0.6f, 1f, 0.3f), new(1f, 0.65f, 0.2f),
        ];

        /// <summary>Charcoal antenna-tower and car-park pillar base.</summary>
        public static readonly Rgb TowerBody = new(0.12f, 0.12f, 0.18f);

        /// <summary>Red aviation-warning antenna beacon.</summary>
        public static readonly Rgb AntennaLight = new(1f, 0.25f, 0.25f);

        /// <summary>Offscreen billboard backing board.</summary>
        public static readonly Rgb SignBoard = new(0.04f, 0.03f, 0.06f);

        /// <summary>Night traffic tail-light red.</summary>
        public static readonly Rgb CarTrail = new(1f, 0.2f, 0.25f);

        /// <summary>Dark metallic car body.</summary>
        public static readonly Rgb CarBody = new(0.12f, 0.12f, 0.16f);

        /// <summary>Reflective city-car cabin tint.</summary>
        public static readonly Rgb CarWindow = new(0.3f, 0.5f, 0.6f);
    }

    /// <summary>Pine-crowned and annual northern-tree trunk tints.</summary>
    public static class NorthernTrees
    {
        /// <summary>Dark grey-brown pine bark.</summary>
        public static readonly Rgb ConiferBark = new(0.28f, 0.19f, 0.12f);

        /// <summary>Creamy-grey papery birch bark.</summary>
        public static readonly Rgb BirchBark = new(0.9f, 0.89f, 0.84f);

        /// <summary>Dark triangular birch bark scars up the trunk.</summary>
        public static readonly Rgb BirchMarks = new(0.13f, 0.12f, 0.11f);

        /// <summary>Thin leafless birch winter twigs cluster.</summary>
        public static readonly Rgb BirchTwigs = new(0.32f, 0.27f, 0.25f);
    }

    /// <summary>Feature-pool glass tints.</summary>
    public static class Pools
    {
        /// <summary>Pale glacial ice-pool glass.</summary>
        public static readonly Rgb PoolIce = Rgb.FromHsv(0.55, 0.15, 0.88);
    }

    /// <summary>Floating-island boulder colours.</summary>
    public static class Rocks
    {
        /// <summary>Moss-grown boulder green.</summary>
        public static readonly Rgb Moss = new(0.4f, 0.55f, 0.2f);
    }

    /// <summary>Mushroom traveller's tent and windmill tints.</summary>
    public static class Rural
    {
        /// <summary>Earthy cloth roof tent-canvas brown.</summary>
        public static readonly Rgb TentCloth = new(0.32f, 0.24f, 0.18f);

        /// <summary>Warm glow behind the tent's cookfire flicker.</summary>
        public static readonly Rgb TentGlow = new(0.55f, 0.32f, 0.15f);

        /// <summary>Weathered off-white windmill plaster.</summary>
        public static readonly Rgb WindmillPlaster = new(0.9f, 0.86f, 0.78f);

        /// <summary>Weathered brown windmill cone cap.</summary>
        public static readonly Rgb WindmillCap = new(0.35f, 0.25f, 0.2f);

        /// <summary>Dark timber wedge bracing.</summary>
        public static readonly Rgb WindmillWood = new(0.45f, 0.33f, 0.22f);

        /// <summary>Pale faded canvas sail.</summary>
        public static readonly Rgb WindmillSail = new(0.92f, 0.88f, 0.8f);

        /// <summary>Weathered brown river water-wheel blades.</summary>
        public static readonly Rgb WaterWheelWood = new(0.4f, 0.28f, 0.18f);
    }

    /// <summary>Sea-anemone nudibranch palette.</summary>
    public static class Seashell
    {
        /// <summary>Crimson knobbed-band gradient stop.</summary>
        public static readonly Rgb Band = Rgb.FromHsv(0.01, 0.6, 0.72);
    }

    /// <summary>Ship hull, sail and lantern materials.</summary>
    public static class Ships
    {
        /// <summary>Weathered dark timber ship hull.</summary>
        public static readonly Rgb Hull = new(0.28f, 0.18f, 0.12f);

        /// <summary>Cream canvas sail of ships and gondolas.</summary>
        public static readonly Rgb Sail = new(0.93f, 0.9f, 0.82f);

        /// <summary>Warm lantern flame yellow.</summary>
        public static readonly Rgb LanternFlame = new(1f, 0.85f, 0.5f);
    }

    /// <summary>Shrine/temple Far East materials.</summary>
    public static class Shrines
    {
        /// <summary>Warm gilded wood gold.</summary>
        public static readonly Rgb Gilding = new(0.7f, 0.55f, 0.25f);

        /// <summary>Torii gate top crossbeam.</summary>
        public static readonly Rgb ToriiCap = new(0.1f, 0.09f, 0.1f);

        /// <summary>Grey ceremonial pagoda stone.</summary>
        public static readonly Rgb PagodaStone = new(0.6f, 0.58f, 0.55f);

        /// <summary>Warm paper-lantern glow.</summary>
        public static readonly Rgb LanternGlow = new(1f, 0.72f, 0.4f);

        /// <summary>Gold topknot orb capping a pagoda or tower spire.</summary>
        public static readonly Rgb SpireOrb = new(0.75f, 0.6f, 0.3f);
    }

    /// <summary>Steamworks machinery and airship materials.</summary>
    public static class Steamworks
    {
        /// <summary>Worn iron clock hand.</summary>
        public static readonly Rgb ClockHand = new(0.12f, 0.1f, 0.08f);

        /// <summary>Warm cream airship hull cloth.</summary>
        public static readonly Rgb AirshipCloth = new(0.82f, 0.76f, 0.62f);

        /// <summary>Forest-green Bell Works locomotive paint.</summary>
        public static readonly Rgb LocomotivePaint = new(0.15f, 0.3f, 0.2f);

        /// <summary>Bright carriage-wheel red rings.</summary>
        public static readonly Rgb WheelRed = new(0.6f, 0.15f, 0.12f);

        /// <summary>Polished locomotive connecting rod.</summary>
        public static readonly Rgb ConnectingRod = new(0.7f, 0.7f, 0.72f);

        /// <summary>Red train buffer beam.</summary>
        public static readonly Rgb BufferBeam = new(0.75f, 0.12f, 0.1f);

        /// <summary>Red train cowcatcher.</summary>
        public static readonly Rgb Cowcatcher = new(0.55f, 0.13f, 0.1f);

        /// <summary>Furnace-door orange firebox opening.</summary>
        public static readonly Rgb FireboxGlow = new(1f, 0.5f, 0.2f);

        /// <summary>Dark charcoal carriage roof.</summary>
        public static readonly Rgb CarriageRoof = new(0.3f, 0.3f, 0.32f);

        /// <summary>Dark-teal unlit carriage window.</summary>
        public static readonly Rgb UnlitCarriageWindow = new(0.35f, 0.4f, 0.45f);

        /// <summary>Mid-brick terracotta building wall.</summary>
        public static readonly Rgb Brick = new(0.55f, 0.35f, 0.28f);

        /// <summary>Soft lamp-warmed clock-tower face.</summary>
        public static readonly Rgb LitClockFace = new(1f, 0.92f, 0.7f);

        /// <summary>Pale cream clock-tower face.</summary>
        public static readonly Rgb ClockFace = new(0.95f, 0.92f, 0.82f);

        /// <summary>Dark clock-tower hour marks.</summary>
        public static readonly Rgb ClockMarks = new(0.15f, 0.12f, 0.1f);

        /// <summary>Dark belfry opening cavity.</summary>
        public static readonly Rgb BelfryOpening = new(0.08f, 0.06f, 0.06f);

        /// <summary>Mid brick factory wall.</summary>
        public static readonly Rgb FactoryBrick = new(0.5f, 0.32f, 0.26f);

        /// <summary>Dark weathered factory roof.</summary>
        public static readonly Rgb FactoryRoof = new(0.32f, 0.3f, 0.3f);

        /// <summary>Night-mode dark grey-blue factory chimney smoke.</summary>
        public static readonly Rgb NightSmoke = new(0.3f, 0.3f, 0.33f);

        /// <summary>Warm grey day-mode factory chimney smoke.</summary>
        public static readonly Rgb Smoke = new(0.65f, 0.63f, 0.6f);
    }

    /// <summary>Open-cast temple material colours.</summary>
    public static class Temples
    {
        /// <summary>Green coastal moss on recovered temple stone.</summary>
        public static readonly Rgb Moss = new(0.45f, 0.55f, 0.2f);

        /// <summary>Warm orange-gold temple doorway fire.</summary>
        public static readonly Rgb DoorwayFire = new(1f, 0.72f, 0.35f);
    }

    /// <summary>Screen-space tints.</summary>
    public static class Tint
    {
        /// <summary>Deep midnight-blue full-screen night tint.</summary>
        public static readonly Rgb Night = new(0.05f, 0.07f, 0.15f);

        /// <summary>Midnight-blue desert-night tint.</summary>
        public static readonly Rgb DesertNight = new(0.06f, 0.08f, 0.16f);
    }

    /// <summary>Traffic lamps, car bodies and wheels.</summary>
    public static class Vehicles
    {
        /// <summary>Taillight red bloom.</summary>
        public static readonly Rgb Tail = new(1f, 0.14f, 0.2f);

        /// <summary>Pale headlight cone glow.</summary>
        public static readonly Rgb Head = new(1f, 0.93f, 0.75f);

        /// <summary>Translucent-darkest car shadow cast on the tarmac.</summary>
        public static readonly Rgb CarShadow = new(0.01f, 0.01f, 0.02f);

        /// <summary>Near-black wheel tyre tone.</summary>
        public static readonly Rgb Tyre = new(0.02f, 0.02f, 0.03f);

        /// <summary>Cool-blue tinted glass of the passenger cabin.</summary>
        public static readonly Rgb CabGlass = new(0.09f, 0.11f, 0.17f);

        /// <summary>Near-black radiator grille tone.</summary>
        public static readonly Rgb Grille = new(0.03f, 0.03f, 0.04f);
    }

    /// <summary>Volcanic waterfall materials.</summary>
    public static class Waterfall
    {
        /// <summary>Dark baked crust crowning the cooled volcanic rim.</summary>
        public static readonly Rgb FallCrust = new(0.22f, 0.06f, 0.04f);
    }

    /// <summary>The sun and moon bodies.</summary>
    public static class Celestial
    {
        /// <summary>Bright midday sun.</summary>
        public static readonly Rgb DaySun = Rgb.FromHsv(0.13, 0.25, 1.0);

        /// <summary>Orange sunset/sunrise sun.</summary>
        public static readonly Rgb DuskSun = Rgb.FromHsv(0.07, 0.7, 1.0);

        /// <summary>Deep-rose blood-moon tint.</summary>
        public static readonly Rgb BloodMoon = Rgb.FromHsv(0.985, 0.55, 0.97);
    }

    /// <summary>Whole-frame colour-grades.</summary>
    public static class Grades
    {
        /// <summary>Soft-gold golden-hour grade.</summary>
        public static readonly Rgb GoldenHour = new(1f, 0.78f, 0.42f);

        /// <summary>Fiery crimson sunset grade.</summary>
        public static readonly Rgb CrimsonSun = new(1f, 0.38f, 0.3f);

        /// <summary>Cherry-blossom pink grade.</summary>
        public static readonly Rgb BlossomPink = new(1f, 0.72f, 0.84f);

        /// <summary>Violet dusk grade.</summary>
        public static readonly Rgb VioletDream = new(0.72f, 0.52f, 1f);

        /// <summary>Cold blue-cyan alpine grade.</summary>
        public static readonly Rgb IceCyan = new(0.62f, 0.9f, 1f);

        /// <summary>Pale cold alpine-white grade.</summary>
        public static readonly Rgb AlpineWhite = new(0.9f, 0.94f, 1f);

        /// <summary>Grey-blue overcast grade.</summary>
        public static readonly Rgb StormSlate = new(0.58f, 0.64f, 0.72f);

        /// <summary>Deep, sunlit biome grade of the Whispering Woods canopy.</summary>
        public static readonly Rgb EmeraldShade = new(0.5f, 0.92f, 0.6f);

        /// <summary>Turquoise tropical grade of the swimming pools.</summary>
        public static readonly Rgb AbyssTeal = new(0.3f, 0.82f, 0.82f);

        /// <summary>Cool blue grade through the Time Portal freeze.</summary>
        public static readonly Rgb MidnightBlue = new(0.42f, 0.55f, 1f);
    }

    /// <summary>Land feature pebble colours.</summary>
    public static class Land
    {
        /// <summary>Warm yellow stone marker.</summary>
        public static readonly Rgb Pebble = new(1f, 0.85f, 0.3f);
    }

    /// <summary>Shared rock facet tone.</summary>
    public static class Rock
    {
        /// <summary>Weathered stone-grey rock facet.</summary>
        public static readonly Rgb Stone = new(0.72f, 0.66f, 0.58f);
    }

    /// <summary>Open sea extras.</summary>
    public static class Sea
    {
        /// <summary>Glowing teal bioluminescent plankton spot.</summary>
        public static readonly Rgb Plankton = Rgb.FromHsv(0.5, 0.5, 1.0);

        /// <summary>Dark volcanic black-sand shore.</summary>
        public static readonly Rgb BlackSand = new(0.25f, 0.22f, 0.22f);

        /// <summary>Pale tan sandy beach.</summary>
        public static readonly Rgb Sand = new(0.86f, 0.78f, 0.58f);

        /// <summary>Dark crimson lava-lake water tint.</summary>
        public static readonly Rgb LavaTint = new(0.2f, 0.08f, 0.05f);
    }

    /// <summary>Shared prop shading glow colours.</summary>
    public static class Shading
    {
        /// <summary>Warm lamp-lit sunlit highlight glow.</summary>
        public static readonly Rgb WarmLight = new(1f, 0.86f, 0.55f);

        /// <summary>Deep indigo cool-sky ambient shadow.</summary>
        public static readonly Rgb CoolShadow = new(0.2f, 0.14f, 0.38f);
    }

    /// <summary>Wispy star colours.</summary>
    public static class Sky
    {
        /// <summary>Cool blue-white star.</summary>
        public static readonly Rgb BlueStar = new(0.7f, 0.8f, 1f);

        /// <summary>Warm yellow-orange star flecks.</summary>
        public static readonly Rgb WarmStar = new(1f, 0.9f, 0.7f);

        /// <summary>Decorative small-moon tones.</summary>
        public static readonly Rgb SecondMoon = new(0.8f, 0.85f, 1f);
    }

    /// <summary>Night-sky event flourishes.</summary>
    public static class SkyEvent
    {
        /// <summary>Green aurora curtain tone.</summary>
        public static readonly Rgb AuroraGreen = new(0.3f, 1f, 0.6f);

        /// <summary>Violet aurora curtain tone.</summary>
        public static readonly Rgb AuroraViolet = new(0.65f, 0.4f, 1f);

        /// <summary>Icy comet tail dust.</summary>
        public static readonly Rgb CometTail = new(0.8f, 0.9f, 1f);

        /// <summary>Comet head streak.</summary>
        public static readonly Rgb CometHead = new(0.85f, 0.95f, 1f);

        /// <summary>Storm-cloud lightning fork flashes.</summary>
        public static readonly Rgb Lightning = new(0.9f, 0.92f, 1f);
    }

    /// <summary>Alienworld shared palette tints.</summary>
    public static class Alien
    {
        /// <summary>Shared amber rock band over alien stone.</summary>
        public static readonly Rgb RockBand = Rgb.FromHsv(0.1, 0.35, 0.9);

        /// <summary>Muted violet alien-shade facet tone.</summary>
        public static readonly Rgb VioletShade = Rgb.FromHsv(0.72, 0.3, 0.6);
    }

    /// <summary>Ambient city palette colours.</summary>
    public static class City
    {
        /// <summary>Dark grey street-lamp post.</summary>
        public static readonly Rgb LampPost = new(0.2f, 0.2f, 0.22f);

        /// <summary>Cool slate-blue, warm teal, pale stone, rust brick, warm clay, dark slate and off-white building material shades.</summary>
        public static readonly Rgb[] Materials =
        [
            new Rgb(0.3f, 0.45f, 0.6f), new Rgb(0.3f, 0.52f, 0.5f), new Rgb(0.62f, 0.62f, 0.6f),
            new Rgb(0.55f, 0.32f, 0.25f), new Rgb(0.75f, 0.65f, 0.5f), new Rgb(0.25f, 0.27f, 0.3f), new Rgb(0.85f, 0.85f, 0.82f),
        ];

        /// <summary>Scarlet, blue, gold, green and violet awning hues.</summary>
        public static readonly Rgb[] Awnings =
        [
            new Rgb(0.8f, 0.2f, 0.2f), new Rgb(0.2f, 0.45f, 0.75f), new Rgb(0.9f, 0.7f, 0.2f),
            new Rgb(0.25f, 0.6f, 0.35f), new Rgb(0.6f, 0.3f, 0.65f),
        ];

        /// <summary>Orange, lemon, lime, berry and tan market-good tints.</summary>
        public static readonly Rgb[] Goods =
        [
            new Rgb(0.9f, 0.35f, 0.15f), new Rgb(0.95f, 0.8f, 0.2f), new Rgb(0.4f, 0.75f, 0.3f),
            new Rgb(0.7f, 0.2f, 0.4f), new Rgb(0.55f, 0.4f, 0.3f),
        ];

        /// <summary>Pale-blue tallest tower and notice-board glow.</summary>
        public static readonly Rgb CoolLight = new(0.75f, 0.9f, 1f);

        /// <summary>Red spire tip and antenna.</summary>
        public static readonly Rgb SpireTip = new(1f, 0.4f, 0.35f);

        /// <summary>Deep teal canal water.</summary>
        public static readonly Rgb CanalWater = new(0.15f, 0.35f, 0.4f);

        /// <summary>Dark brown market awning poles.</summary>
        public static readonly Rgb MarketWood = new(0.42f, 0.28f, 0.17f);

        /// <summary>Warm lantern glow.</summary>
        public static readonly Rgb LanternGlow = new(1f, 0.75f, 0.35f);

        /// <summary>Warm brown alley stone.</summary>
        public static readonly Rgb Stone = new(0.45f, 0.38f, 0.3f);
    }

    /// <summary>Ambient cyberpunk city palette colours.</summary>
    public static class Cyberpunk
    {
        /// <summary>Red aviation/corporate beacons at tower tips.</summary>
        public static readonly Rgb Beacon = new(1f, 0.3f, 0.3f);

        /// <summary>Dark steel-blue arcology tower body (the Wet Arcade).</summary>
        public static readonly Rgb ArcologyBody = new(0.16f, 0.17f, 0.24f);

        /// <summary>Warm lit apartment/office window pane glow.</summary>
        public static readonly Rgb LitPane = new(1f, 0.85f, 0.6f);

        /// <summary>Industrial-grey corporate slab / rail steel.</summary>
        public static readonly Rgb Steel = new(0.2f, 0.21f, 0.26f);

        /// <summary>Bright overhead-train carriage window.</summary>
        public static readonly Rgb LitTrainPane = new(0.95f, 0.95f, 1f);

        /// <summary>Dark blue unlit train window.</summary>
        public static readonly Rgb DarkTrainPane = new(0.12f, 0.16f, 0.22f);

        /// <summary>Cool steel-grey overhead-train carriage body.</summary>
        public static readonly Rgb TrainBody = new(0.45f, 0.48f, 0.55f);

        /// <summary>Near-black delivery-drone core.</summary>
        public static readonly Rgb Drone = new(0.15f, 0.15f, 0.18f);

        /// <summary>Pulsing red delivery-drone navigation blink.</summary>
        public static readonly Rgb RedBlink = new(1f, 0.2f, 0.2f);

        /// <summary>Pulsing green delivery-drone navigation blink.</summary>
        public static readonly Rgb GreenBlink = new(0.3f, 1f, 0.5f);

        /// <summary>Neutral grey daytime ambient smog.</summary>
        public static readonly Rgb DaySmog = new(0.62f, 0.62f, 0.66f);

        /// <summary>Magenta low-level neon-lit dusk smog.</summary>
        public static readonly Rgb MagentaSmog = new(0.7f, 0.28f, 0.52f);

        /// <summary>Amber low-level neon-lit dusk smog.</summary>
        public static readonly Rgb AmberSmog = new(0.8f, 0.42f, 0.34f);

        /// <summary>Violet mid-level neon-lit dusk smog.</summary>
        public static readonly Rgb VioletSmog = new(0.34f, 0.3f, 0.58f);

        /// <summary>Near-black upper night smog.</summary>
        public static readonly Rgb NightSmogTop = new(0.05f, 0.045f, 0.08f);

        /// <summary>Dark slate sidewalk floor.</summary>
        public static readonly Rgb Concrete = new(0.12f, 0.11f, 0.15f);

        /// <summary>Dark overhang awning under arcology entrances.</summary>
        public static readonly Rgb Awning = new(0.04f, 0.03f, 0.05f);

        /// <summary>Warm electric overhead light-strip under skybridges.</summary>
        public static readonly Rgb ShopWindow = new(1f, 0.78f, 0.48f);

        /// <summary>Warm white overhead fluorescent service light.</summary>
        public static readonly Rgb SkybridgeLight = new(1f, 0.8f, 0.55f);

        /// <summary>Muted gold zoned walkway edge line.</summary>
        public static readonly Rgb YellowLine = new(0.8f, 0.7f, 0.35f);

        /// <summary>Warm amber sodium street lamp glow over the service road crossing.</summary>
        public static readonly Rgb Sodium = new(1f, 0.62f, 0.3f);

        /// <summary>Near-black cyberpunk service walkway pipes and cable rigs.</summary>
        public static readonly Rgb Pole = new(0.06f, 0.06f, 0.08f);
        /// <summary>
        /// The near-black tone for cables, which the comment on Pole also covers. It is darker than
        /// Pole in every channel: 0.04 against 0.06 for red and green, and 0.05 against 0.08 for
        /// blue.
        /// </summary>
        public static readonly Rgb Cable = new(0.04f, 0.04f, 0.05f);

        /// <summary>Steel-blue service-road edge line.</summary>
        public static readonly Rgb RoadEdge = new(0.15f, 0.15f, 0.2f);

        /// <summary>Dark service-walkway paving tone.</summary>
        public static readonly Rgb Pavement = new(0.1f, 0.1f, 0.13f);

        /// <summary>Muted slate service-walkway kerb.</summary>
        public static readonly Rgb Kerb = new(0.2f, 0.2f, 0.25f);
    }

    /// <summary>Ambient desert palette colours.</summary>
    public static class Desert
    {
        /// <summary>Sunlit above-track red sand tone.</summary>
        public static readonly Rgb RedSand = new(0.84f, 0.55f, 0.34f);

        /// <summary>Straw-yellow track-corridor sand tone.</summary>
        public static readonly Rgb Straw = new(0.66f, 0.56f, 0.34f);

        /// <summary>Deep goldfish-orange track mouth shadow.</summary>
        public static readonly Rgb DuneShadow = new(0.28f, 0.2f, 0.14f);

        /// <summary>Bleached mud-yellow highland kasbah wall.</summary>
        public static readonly Rgb Mud = new(0.76f, 0.5f, 0.36f);

        /// <summary>Weathered sandy-brown rock kasbah base.</summary>
        public static readonly Rgb KasbahRock = new(0.78f, 0.64f, 0.46f);

        /// <summary>Warm orange campfire glow of the worker camp.</summary>
        public static readonly Rgb CampGlow = new(1f, 0.72f, 0.36f);

        /// <summary>Mild olive grass of the Oasis garden patch.</summary>
        public static readonly Rgb OasisGrass = new(0.36f, 0.44f, 0.2f);

        /// <summary>Sand-brown withered patch inside the Oasis.</summary>
        public static readonly Rgb DryPatch = new(0.6f, 0.52f, 0.3f);

        /// <summary>Dark camel hide tone.</summary>
        public static readonly Rgb Camel = new(0.34f, 0.25f, 0.17f);
    }

    /// <summary>Floating-island airship palette.</summary>
    public static class FloatingIslands
    {
        /// <summary>Striped airship hull canvas cycle (cream, white, red, blue, hay yellow).</summary>
        public static readonly Rgb[] SailColours =
        [
            new Rgb(0.93f, 0.88f, 0.76f), new Rgb(0.95f, 0.95f, 0.93f), new Rgb(0.75f, 0.25f, 0.2f),
            new Rgb(0.3f, 0.4f, 0.65f), Hay,
        ];

        /// <summary>Hanging travel-airship hull timber.</summary>
        public static readonly Rgb Hull = new(0.45f, 0.3f, 0.18f);

        /// <summary>Darker keel of the hanging travel-airship hull.</summary>
        public static readonly Rgb DarkHull = new(0.3f, 0.2f, 0.14f);

        /// <summary>Red triangular windsock pennant flags at each end of the hull.</summary>
        public static readonly Rgb Pennant = new(0.85f, 0.2f, 0.2f);

        /// <summary>Brass-gold deck finish, lantern glow and temple lantern flame.</summary>
        public static readonly Rgb Gilt = new(0.85f, 0.7f, 0.3f);

        /// <summary>Wooden docking propeller blade.</summary>
        public static readonly Rgb PropellerBlade = new(0.6f, 0.55f, 0.45f);

        /// <summary>Hub cap joining the docking propeller blades.</summary>
        public static readonly Rgb PropellerHub = new(0.5f, 0.45f, 0.35f);
    }

    /// <summary>Freeform growing forest palette.</summary>
    public static class Forest
    {
        /// <summary>Warm brown bark shared by every island building.</summary>
        public static readonly Rgb Bark = new(0.4f, 0.3f, 0.22f);

        /// <summary>Warm brown plank of the front door.</summary>
        public static readonly Rgb Door = new(0.4f, 0.25f, 0.15f);

        /// <summary>Dark timber half-timbering frame.</summary>
        public static readonly Rgb Timber = new(0.24f, 0.16f, 0.1f);

        /// <summary>Plaster-wall room base plaster cycle (cream, ochre, pink-stone).</summary>
        public static readonly Rgb[] PlasterBases =
        [
            new Rgb(0.86f, 0.8f, 0.66f), new Rgb(0.84f, 0.73f, 0.52f),
            new Rgb(0.85f, 0.76f, 0.7f),
        ];

        /// <summary>Thatched-roof room base thatch cycle.</summary>
        public static readonly Rgb[] ThatchBases =
        [
            new Rgb(0.62f, 0.5f, 0.3f), new Rgb(0.56f, 0.46f, 0.3f),
            new Rgb(0.68f, 0.57f, 0.34f),
        ];

        /// <summary>Warm brown garden bed earth.</summary>
        public static readonly Rgb Dirt = new(0.55f, 0.43f, 0.3f);

        /// <summary>Night-lit warm gold cottage window glow.</summary>
        public static readonly Rgb LitWindow = new(1f, 0.78f, 0.35f);

        /// <summary>Vivid orange pumpkin garden patch.</summary>
        public static readonly Rgb Pumpkin = new(0.9f, 0.45f, 0.08f);

        /// <summary>Dark green twisted pumpkin vine stalk of the allotment.</summary>
        public static readonly Rgb PumpkinStalk = new(0.3f, 0.4f, 0.15f);

        /// <summary>Bright green witch's brew in the Apothecary's cauldron.</summary>
        public static readonly Rgb Brew = Rgb.FromHsv(0.33, 0.8, 0.9);

        /// <summary>Near-black cauldron body and smoke of the Apothecary.</summary>
        public static readonly Rgb Cauldron = new(0.08f, 0.08f, 0.1f);
    }

    /// <summary>Cathedral Spires jungle palette.</summary>
    public static class Jungle
    {
        /// <summary>Saturated deep jungle-floor green.</summary>
        public static readonly Rgb JungleGreen = Rgb.FromHsv(0.33, 0.65, 0.42);

        /// <summary>Brighter young-growth lianas and leaves.</summary>
        public static readonly Rgb YoungLeaf = Rgb.FromHsv(0.25, 0.6, 0.55);

        /// <summary>Moss-grown stepping-stone boulder faces.</summary>
        public static readonly Rgb MossyStone = new(0.62f, 0.60f, 0.50f);

        /// <summary>Natural jungle rock outcropping tone.</summary>
        public static readonly Rgb FallsRock = new(0.45f, 0.42f, 0.37f);
    }

    /// <summary>The central kingdom of farmlands and villages.</summary>
    public static class Kingdom
    {
        /// <summary>Trodden tan axis road and castle walkway dirt.</summary>
        public static readonly Rgb RoadDirt = new(0.62f, 0.5f, 0.34f);

        /// <summary>Warm terracotta roof tile tone of farmhouses and the town.</summary>
        public static readonly Rgb Terracotta = Rgb.FromHsv(0.06, 0.5, 0.5);

        /// <summary>Soft sage riverbank tone.</summary>
        public static readonly Rgb RiverBank = new(0.55f, 0.45f, 0.3f);

        /// <summary>Weathered red-brown Grain Mill body.</summary>
        public static readonly Rgb MillHouse = Rgb.FromHsv(0.05, 0.5, 0.5);

        /// <summary>Khaki riverbank reed tone.</summary>
        public static readonly Rgb Reed = new(0.6f, 0.6f, 0.3f);

        /// <summary>Ripe Windmill wheat tone.</summary>
        public static readonly Rgb RipeWheat = new(0.85f, 0.72f, 0.35f);

        /// <summary>Green Old Orchard crop tone.</summary>
        public static readonly Rgb GreenCrop = new(0.4f, 0.65f, 0.25f);

        /// <summary>Dreamy lavender painted patch on the Orchard house door.</summary>
        public static readonly Rgb Lavender = new(0.62f, 0.5f, 0.78f);

        /// <summary>Warm brick-red Orchard farmhouse body.</summary>
        public static readonly Rgb Farmhouse = Rgb.FromHsv(0.03, 0.55, 0.5);

        /// <summary>Burnt-red farmhouse roof tile tone.</summary>
        public static readonly Rgb RedRoof = Rgb.FromHsv(0.06, 0.55, 0.55);
    }

    /// <summary>Traveller's Meadow seasonal wood palette.</summary>
    public static class Meadow
    {
        /// <summary>Fresh spring machair green.</summary>
        public static readonly Rgb SpringGreen = new(0.45f, 0.8f, 0.3f);

        /// <summary>Dry autumnal gold grass.</summary>
        public static readonly Rgb AutumnGold = new(0.72f, 0.58f, 0.28f);

        /// <summary>Dark leafless winter-wood canopy.</summary>
        public static readonly Rgb WinterWoods = new(0.3f, 0.27f, 0.25f);

        /// <summary>Warm brown edge-of-wood log house tint.</summary>
        public static readonly Rgb LoneOakWood = new(0.4f, 0.31f, 0.22f);
    }

    /// <summary>The Open Sea's west-most island palette.</summary>
    public static class OpenSea
    {
        /// <summary>Deep cobalt open-ocean water tint.</summary>
        public static readonly Rgb DeepSea = Rgb.FromHsv(0.59, 0.8, 0.62);

        /// <summary>Teal inner lagoon water tint.</summary>
        public static readonly Rgb Lagoon = Rgb.FromHsv(0.49, 0.55, 0.86);

        /// <summary>Pale translucent shallows water tint.</summary>
        public static readonly Rgb Shallows = Rgb.FromHsv(0.47, 0.3, 0.97);

        /// <summary>Bright off-white sand tone.</summary>
        public static readonly Rgb WhiteSand = new(0.97f, 0.95f, 0.88f);

        /// <summary>Weathered tan shoreline beach rock tone.</summary>
        public static readonly Rgb ShoreRock = new(0.5f, 0.42f, 0.36f);

        /// <summary>Hidden green-blue mini citadel moat water.</summary>
        public static readonly Rgb CitadelWater = Rgb.FromHsv(0.47, 0.42, 0.74);

        /// <summary>Pale grey citadel island rock.</summary>
        public static readonly Rgb CitadelRock = Rgb.FromHsv(0.45, 0.12, 0.62);

        /// <summary>Soft green hidden citadel garden.</summary>
        public static readonly Rgb CitadelGreen = Rgb.FromHsv(0.33, 0.45, 0.55);

        /// <summary>Iridescent shared pearl gradient stop.</summary>
        public static readonly Rgb Pearl = Rgb.FromHsv(0.98, 0.4, 0.95);

        /// <summary>Pale weathered green-grey drowned-citadel stone.</summary>
        public static readonly Rgb DrownedStone = new(0.72f, 0.74f, 0.76f);

        /// <summary>Pale teal aged-copper centrepiece.</summary>
        public static readonly Rgb WeatheredCopper = Rgb.FromHsv(0.47, 0.25, 0.55);

        /// <summary>Grassy turf walkway and arch tone.</summary>
        public static readonly Rgb Turf = new(0.42f, 0.58f, 0.24f);

        /// <summary>Bright yellow coastal gorse tone.</summary>
        public static readonly Rgb Gorse = new(0.78f, 0.74f, 0.22f);

        /// <summary>Ochre cliff-rock facing tone.</summary>
        public static readonly Rgb CliffRock = new(0.62f, 0.48f, 0.34f);

        /// <summary>Headland black course-stripe tone.</summary>
        public static readonly Rgb BlackBand = new(0.13f, 0.13f, 0.15f);

        /// <summary>Headland red course-stripe tone.</summary>
        public static readonly Rgb RedBand = new(0.66f, 0.15f, 0.12f);

        /// <summary>Loose weathered cobble-rock tones.</summary>
        public static readonly Rgb LooseRock = new(0.42f, 0.36f, 0.32f);
    }

    /// <summary>Ancient ruin material colours.</summary>
    public static class Ruins
    {
        /// <summary>Weathered ancient stone tone.</summary>
        public static readonly Rgb Stone = new(0.7f, 0.65f, 0.5f);

        /// <summary>Obelisk stone shaft tone.</summary>
        public static readonly Rgb ObeliskStone = new(0.78f, 0.66f, 0.48f);

        /// <summary>Gilded obelisk amber tip.</summary>
        public static readonly Rgb GildedTip = new(1f, 0.85f, 0.45f);

        /// <summary>Rubble statue warm stone tone.</summary>
        public static readonly Rgb StatueStone = new(0.8f, 0.7f, 0.52f);

        /// <summary>Cool gate-ring stone tone.</summary>
        public static readonly Rgb RingGateStone = new(0.55f, 0.56f, 0.6f);

        /// <summary>Glowing rune crystal cyan.</summary>
        public static readonly Rgb Rune = new(0.5f, 0.9f, 1f);

        /// <summary>Temple stone base of the fallen aqueduct ruin clue.</summary>
        public static readonly Rgb AqueductStone = new(0.78f, 0.68f, 0.52f);
    }

    /// <summary>Soul Harbour loading grounds and colour-streak ghost road palette.</summary>
    public static class SpiritRealm
    {
        /// <summary>Soft white-blue ghost glow shared by every streak, lamppost and sigil rune.</summary>
        public static readonly Rgb SpiritGlow = new(0.7f, 0.95f, 1f);

        /// <summary>Pale grey supply-crate and barracks stone.</summary>
        public static readonly Rgb Stone = new(0.55f, 0.55f, 0.52f);

        /// <summary>Sun-bleached ivory washed plaster of the whitewashed buildings.</summary>
        public static readonly Rgb Walls = new(0.82f, 0.74f, 0.6f);

        /// <summary>Dark blue-grey slate of the crooked gabled roofs.</summary>
        public static readonly Rgb Roofs = new(0.2f, 0.22f, 0.26f);

        /// <summary>Weathered fabric of the harbour flag snapping on its mast.</summary>
        public static readonly Rgb Flag = new(0.6f, 0.58f, 0.54f);
    }

    /// <summary>Steampunk city warehouse, gear and steam lamp materials.</summary>
    public static class Steampunk
    {
        /// <summary>Khaki steampunk warehouse wall.</summary>
        public static readonly Rgb Stone = new(0.55f, 0.45f, 0.38f);

        /// <summary>Dark copper roof/truss girder, also the watchtower gear body.</summary>
        public static readonly Rgb Girder = new(0.45f, 0.25f, 0.2f);

        /// <summary>Pale grey steam.</summary>
        public static readonly Rgb Steam = new(0.85f, 0.85f, 0.85f);

        /// <summary>Slate-blue unlit warehouse window.</summary>
        public static readonly Rgb UnlitGlass = new(0.25f, 0.3f, 0.35f);

        /// <summary>Dark slate shadow brick of the district buildings and lab tower.</summary>
        public static readonly Rgb Brick = new(0.3f, 0.32f, 0.36f);

        /// <summary>Warm charcoal slate roof of the district buildings.</summary>
        public static readonly Rgb BuildingRoof = new(0.35f, 0.33f, 0.32f);
    }

    /// <summary>Strange Tower spire and queer-wood palette.</summary>
    public static class Strange
    {
        /// <summary>Pale chalk-stone tower column.</summary>
        public static readonly Rgb Stone = new(0.78f, 0.80f, 0.86f);

        /// <summary>Cream bone spire tip.</summary>
        public static readonly Rgb SpireBone = new(0.9f, 0.86f, 0.76f);

        /// <summary>Rich violet canopy highlight.</summary>
        public static readonly Rgb DeepViolet = Rgb.FromHsv(0.7, 0.55, 0.42);

        /// <summary>Plum queer-wood bark.</summary>
        public static readonly Rgb VioletBark = Rgb.FromHsv(0.76, 0.35, 0.42);

        /// <summary>Twisting dusky-lavender trunk of the strange tree.</summary>
        public static readonly Rgb TwistedTreeStone = Rgb.FromHsv(0.7, 0.35, 0.17);
    }

    /// <summary>Sunken Realm drowned-palace and marine-life materials.</summary>
    public static class SunkenRealm
    {
        /// <summary>Pale blue-grey drowned-palace stone.</summary>
        public static readonly Rgb PalaceStone = new(0.85f, 0.8f, 0.7f);

        /// <summary>Pale teal aged-copper palace detail.</summary>
        public static readonly Rgb WeatheredCopper = Rgb.FromHsv(0.46, 0.35, 0.7);

        /// <summary>Deep cyan temple-guardian glow accent.</summary>
        public static readonly Rgb GuardianGlow = new(0.45f, 0.95f, 0.9f);

        /// <summary>Pale clay-green kelp-covered stone.</summary>
        public static readonly Rgb KelpStone = new(0.7f, 0.72f, 0.66f);

        /// <summary>Dusky coral-rock ledge base of the coral cliff.</summary>
        public static readonly Rgb ReefRock = Rgb.FromHsv(0.08, 0.3, 0.5);

        /// <summary>Warm cream cone-shell body.</summary>
        public static readonly Rgb ShellCream = new(0.92f, 0.84f, 0.74f);

        /// <summary>Pale peachy cone-shell body.</summary>
        public static readonly Rgb ShellPeach = new(0.96f, 0.82f, 0.72f);

        /// <summary>Vibrant crimson starfish body.</summary>
        public static readonly Rgb StarfishRed = Rgb.FromHsv(0.04, 0.7, 0.85);

        /// <summary>Bright amber reef fish body.</summary>
        public static readonly Rgb FishGold = new(0.95f, 0.78f, 0.35f);

        /// <summary>Wreck-clutter and reef-ledge coral tone repertoire.</summary>
        public static readonly Rgb[] ClutterTones =
        [
            Rgb.FromHsv(0.97, 0.45, 0.8),
            Rgb.FromHsv(0.08, 0.55, 0.85),
            Rgb.FromHsv(0.13, 0.5, 0.85),
        ];

        /// <summary>Palace-ruin and reef coral tint repertoire.</summary>
        public static readonly Rgb[] CoralTones =
        [
            Rgb.FromHsv(0.97, 0.55, 0.95),
            Rgb.FromHsv(0.07, 0.7, 0.95),
            Rgb.FromHsv(0.78, 0.45, 0.85),
            Rgb.FromHsv(0.14, 0.65, 0.95),
            Rgb.FromHsv(0.5, 0.45, 0.85),
        ];

        /// <summary>Ancient pottery-belly amphora tone repertoire.</summary>
        public static readonly Rgb[] AmphoraTones =
        [
            new(0.82f, 0.4f, 0.22f),
            new(0.86f, 0.62f, 0.4f),
            new(0.66f, 0.28f, 0.18f),
        ];

        /// <summary>Reef barnacle-cluster cream shade repertoire.</summary>
        public static readonly Rgb[] ScallopTones =
        [
            new(0.95f, 0.88f, 0.78f),
            new(0.96f, 0.76f, 0.72f),
            new(0.97f, 0.8f, 0.62f),
        ];
    }

    /// <summary>The Desolation's shared underworld ambience and furnishings.</summary>
    public static class Underground
    {
        /// <summary>Bright orange-red forge-fire tone.</summary>
        public static readonly Rgb Fire = Rgb.FromHsv(0.08, 0.85, 1.0);

        /// <summary>Dark brown bronze.</summary>
        public static readonly Rgb Bronze = new(0.45f, 0.32f, 0.2f);

        /// <summary>Deep blue night-sky skylight slats.</summary>
        public static readonly Rgb NightSkylight = new(0.2f, 0.25f, 0.45f);

        /// <summary>Soft blue/leak skylight slat glow during day.</summary>
        public static readonly Rgb DaySkylight = new(0.6f, 0.82f, 1f);

        /// <summary>Damp green moss clump tone.</summary>
        public static readonly Rgb Moss = new(0.22f, 0.42f, 0.2f);

        /// <summary>Cold blue-green luminous glowworm slime tone.</summary>
        public static readonly Rgb Glowworm = new(0.6f, 1f, 0.9f);
    }

    /// <summary>Open-Sea volcano rock and lava-cap palette.</summary>
    public static class Volcano
    {
        /// <summary>Obsidian-black cooled volcanic rock rim.</summary>
        public static readonly Rgb CooledRim = new(0.15f, 0.08f, 0.06f);

        /// <summary>Rust-brown hardened rock shell capping the still lava lake.</summary>
        public static readonly Rgb LakeCrust = new(0.18f, 0.1f, 0.08f);
    }

    /// <summary>Far snowy highlands outcrop and grove palette.</summary>
    public static class WildPeaks
    {
        /// <summary>Pale blue-white ice/snow sheen.</summary>
        public static readonly Rgb Frost = new(0.93f, 0.96f, 1f);

        /// <summary>Cold grey-brown granite outcrop face.</summary>
        public static readonly Rgb SummitStone = new(0.55f, 0.53f, 0.5f);

        /// <summary>Warm dusty-grey mountain road tone.</summary>
        public static readonly Rgb Road = new(0.4f, 0.4f, 0.42f);

        /// <summary>Warm honey-brown rustic cabin plank timber.</summary>
        public static readonly Rgb FjordWood = new(0.42f, 0.33f, 0.24f);

        /// <summary>Deep wine-red shingled roof tone of the fjord cabins.</summary>
        public static readonly Rgb RedRoof = new(0.6f, 0.16f, 0.12f);

        /// <summary>Mottled mossy dirt/soil cabin cellar and collapsed-shed wall tone.</summary>
        public static readonly Rgb Earth = new(0.42f, 0.37f, 0.3f);

        /// <summary>Pale icy-grey frost sheen on branches.</summary>
        public static readonly Rgb GroveFrost = new(0.84f, 0.88f, 0.93f);

        /// <summary>Weathered dark timber trunk of the disused storm grove trees.</summary>
        public static readonly Rgb GroveWood = new(0.36f, 0.3f, 0.25f);
    }
}

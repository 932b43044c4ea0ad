/*
 * Builds a square island of cells from a seed and runs its cell game. Generate turns Perlin noise,
 * difficulty and a random outline into stepped corner heights, builds a flat-shaded mesh, collider
 * and checker texture, then places the player, watchman, optional hunter, plants and obelisk on
 * flat cells. Each cell's type and energy are the game state: SetCell swaps its type and pooled
 * object, FeedCell and DrainCell change energy and queue the cell, and Update eases queued
 * energies toward whole numbers while UpdateCellVisuals picks plant stages. Start must run first,
 * creating the components, pools and list that Generate and Update use.
 */
using System.Collections.Generic;
using UnityEngine;

public class IslandGenerator : MonoBehaviour {
    /// <summary>
    /// Edge length of the square island in cells. Generate sizes heights to (size+1)² corners,
    /// cells to size² and the mesh to six vertices per cell; with 64 that is 4225 corners, 4096
    /// cells and 24576 vertices.
    /// </summary>
    public int size = 64;

    /// <summary>
    /// When set, each height is floored to a whole step before being multiplied by quantizeHeight,
    /// so most ground sits on terraces 1.2 units apart and whole cells can come out flat.
    /// </summary>
    public bool quantizeLandscapes = true;
    /// <summary>
    /// Adds the octaves[1] noise on top of octaves[0]; octaves[1] is still read for its scale and
    /// amplitude either way.
    /// </summary>
    public bool useSecondOctave = true;

    public Material material;
    public PhysicMaterial physMaterial;
    /// <summary>
    /// Generate reads entries 0 and 1 unconditionally, so two entries are required. The random
    /// value drawn between x and y divides the grid coordinates before sampling noise, so a larger
    /// value gives broader hills.
    /// </summary>
    [Tooltip("Octave size randomized between X and Y, and scaled by Z")]
    public Vector3[] octaves;

    /// <summary>
    /// Indexed by themeIndex: entry 0 normally, entry 1 under the EnergyDrain hazard. Each theme
    /// supplies the two checker colors and the rock color that Generate jitters.
    /// </summary>
    public Theme[] themes;
    /// <summary>
    /// One entry is chosen per island in SetRandomEnvironment; it supplies fog, the landscape
    /// material, scene objects to toggle, and the hazard with its sounds.
    /// </summary>
    public IsleEnvironment[] environments;
    
    /// <summary>
    /// Prefabs handed to the pools in Start. The totem prefab serves saplings, trees and totems,
    /// because Spawn sends all three to the Sapling pool.
    /// </summary>
    public GameObject watchman;
    public GameObject hunter;
    public GameObject hound;
    public GameObject totem;
    public GameObject totemShadow;
    public GameObject obelisk;
    public GameObject cairn;
    public GameObject fxThresholdRipple;
    /// <summary>
    /// The scene's player object; SetCell and the earthquake move it directly instead of spawning
    /// it.
    /// </summary>
    public GameObject player;

    /// <summary>
    /// Maps the fractional part of a totem's energy to how much of the next rock step shows in
    /// GetTotemStackHeight.
    /// </summary>
    public AnimationCurve rockStepCurve;

    /// <summary>
    /// Height of the first rock on a totem stack; each further rock is 0.95 of the one below. Also
    /// lifts watchmen and hunters and raises the upper sight target in TestLineOfSight.
    /// </summary>
    public static float rockStepHeight = 0.3f;
    /// <summary>
    /// World height of one terrain step. The earthquake also sinks the island and player at this
    /// many units per second.
    /// </summary>
    const float quantizeHeight = 1.2f;
    
    /// <summary>
    /// Corner heights, (size+1) by (size+1), row-major at y*(size+1)+x; a cell's four corners are
    /// (x,y), (x+1,y), (x,y+1) and (x+1,y+1).
    /// </summary>
    float[] heights;
    /// <summary>
    /// Row-major game cells at y*size+x, one per terrain square, rebuilt by each Generate. Unity
    /// does not serialize them.
    /// </summary>
    [System.NonSerialized]
    public Cell[] cells;
    /// <summary>
    /// Cells whose energy is still easing toward a whole number; UpdateCell adds them and Update
    /// drops each once it settles.
    /// </summary>
    List<Cell> activeCells;

    Mesh mesh;
    MeshFilter mf;
    MeshRenderer mr;
    MeshCollider mc;

    /// <summary>
    /// One texel per cell, holding the checker or rock color chosen in Generate.
    /// </summary>
    Texture2D tex;

    /// <summary>
    /// Seed of the last island. A negative seed in Generate takes this value and then increments
    /// it, so repeated random requests step through consecutive seeds.
    /// </summary>
    int lastSeed;
    float lastDifficulty;

    /// <summary>
    /// 0 by default, 1 when the chosen environment has the EnergyDrain hazard; selects the theme
    /// colors and rock list.
    /// </summary>
    int themeIndex;

    /// <summary>
    /// The environment entry picked for the current island; UpdateEnvironment reads its hazard and
    /// passes its sound fields by ref to the menu.
    /// </summary>
    IsleEnvironment environmentData;

    float timer;
    MenuManager menu;

    /// <summary>
    /// Generate places a hunter when difficulty plus (seed % 10) * 0.01 exceeds this. With the
    /// default 0.75, difficulty 0.7 and seed 57 give 0.77, so a hunter appears; seed 50 gives 0.70
    /// and none does.
    /// </summary>
    public float HunterThreshold = 0.75f;
    float hazardDuration = 60f;
    /// <summary>
    /// Seconds left until the next earthquake or lightning event; InitGameplay sets it to 45 and
    /// each event resets it to 45 to 75.
    /// </summary>
    float hazardTimer = 45f;

    void Start() {
        mf = this.gameObject.AddComponent<MeshFilter>();
        mr = this.gameObject.AddComponent<MeshRenderer>();
        mc = this.gameObject.AddComponent<MeshCollider>();
        // No cooking options are set, so Unity's optional cooking steps are skipped for the
        // collider mesh, which is rebuilt on every island.
        mc.cookingOptions = MeshColliderCookingOptions.None;

        // Requires a scene object named Menu with a MenuManager; if it is missing, Find gives null
        // and the GetComponent call throws.
        menu = GameObject.Find("Menu").GetComponent<MenuManager>();

        // Pools are indexed by the numeric value of Cell.eType, so the array must be longer than
        // the largest type used. Types left without a pool here make Spawn log an error and return
        // null.
        pools = new Pool[12];
        pools[(int)Cell.eType.Sapling] = new Pool(200, totem);
        pools[(int)Cell.eType.Watchman] = new Pool(5, watchman);
        pools[(int)Cell.eType.Hunter] = new Pool(5, hunter);
        pools[(int)Cell.eType.Hound] = new Pool(20, hound);
        pools[(int)Cell.eType.TotemShadow] = new Pool(5, totemShadow);
        pools[(int)Cell.eType.Cairn] = new Pool(5, cairn);
        pools[(int)Cell.eType.Obelisk] = new Pool(5, obelisk);
        pools[(int)Cell.eType.fxThresholdRipple] = new Pool(5, fxThresholdRipple);

        // Must exist before Generate, because Flush clears it.
        activeCells = new List<Cell>();
        
        // Island id -1, seed 0, difficulty 0: seed 0 is not negative, so lastSeed becomes 0 and
        // the player-start scan runs, and difficulty 0 is below 0.025, so environment 0 is chosen.
        Generate(-1, 0, 0);
    }
    /// <summary>
    /// Returns the current island to a blank state: every child object is deactivated for reuse,
    /// every cell is flushed, the active list is emptied and the island object goes back to the
    /// origin.
    /// </summary>
    void Flush() {
        for(int i = this.transform.childCount-1; i >= 0; i--) {
            Despawn(this.transform.GetChild(i).gameObject);
        }
        // cells is still null on the first Generate from Start.
        if(cells != null) {
            for (int x = 0; x < this.size; x++) {
                for (int y = 0; y < this.size; y++) {
                    if(cells[(y * size) + x] != null)
                        cells[(y * size) + x].Flush();
                }
            }
        }
        activeCells.Clear();

        // Undoes any sinking left by an earthquake, since the island object itself is moved.
        this.gameObject.transform.position = Vector3.zero;
    }

    /// <summary>
    /// Restarts the hazard countdown, so the first earthquake or lightning event comes 45 seconds
    /// into play.
    /// </summary>
    public void InitGameplay() {
        hazardTimer = 45f;
    }

    public bool IsTutorial() {
        return false;
    }


    /// <summary>
    /// Called each frame with the frame time and the player's picker. EnergyDrain bleeds energy
    /// steadily; Earthquake and Lightning count hazardTimer down and fire events when it crosses
    /// set marks.
    /// </summary>
    public void UpdateEnvironment(float dt, PlayerPicker plr) {

        if (environmentData.sfxAmbientLoop != null) {
            menu.PlaySFXLoop(ref environmentData.sfxAmbientLoop, plr.transform, 1f, 1f);
        }

        switch (environmentData.hazard) {
            case IsleEnvironment.eHazard.EnergyDrain:

                // 0.025 energy per second, so a full unit takes 40 seconds.
                plr.GentlyDrainEnergy(dt * 0.025f);

                break;
            case IsleEnvironment.eHazard.Earthquake:
                hazardTimer -= dt;
                // hazardTimer + dt is the previous value, so each test is true only on the frame
                // the timer passes below its mark, and each of the five tremors fires once per
                // countdown. Shake and volume grow as the timer falls: at 32 the shake is 1.1 -
                // 0.5 = 0.6 and the volume 0.2; at 3 they are about 1.05 and 0.925.
                if(hazardTimer < 32f && (hazardTimer + dt) > 32f ||
                        hazardTimer < 19f && (hazardTimer + dt) > 19f ||
                        hazardTimer < 11f && (hazardTimer + dt) > 11f ||
                        hazardTimer < 6f && (hazardTimer + dt) > 6f ||
                        hazardTimer < 3f && (hazardTimer + dt) > 3f) {
                    plr.CameraShake(1.1f - (hazardTimer / 64f));
                    menu.PlaySFX(ref environmentData.sfxEventSecondary, plr.transform.position, 1f - (hazardTimer / 40f));
                }
                // The main quake fires when the timer passes 1, with a fixed shake of 3.
                if(hazardTimer < 1f && (hazardTimer + dt) > 1f) {
                    plr.CameraShake(3f);
                    menu.PlaySFX(ref environmentData.sfxEventPrimary, plr.transform.position);
                }
                
                // From 1 until the timer goes below 0 the island and player sink together at
                // quantizeHeight per second, so over that last second they drop about one terrain
                // step; Flush restores the island position on the next Generate.
                if (hazardTimer < 1f) {
                    Vector3 p = this.gameObject.transform.position;
                    p.y -= dt * quantizeHeight;
                    this.gameObject.transform.position = p;
                    p = player.transform.position;
                    p.y -= dt * quantizeHeight;
                    player.transform.position = p;
                }
                // After the sink, the next countdown is 45 to 75 seconds.
                if(hazardTimer < 0) {
                    hazardTimer = 45f + Random.Range(0f, 30f);
                }

                break;
            case IsleEnvironment.eHazard.Lightning:
                hazardTimer -= dt;
                // Lightning only plays its sound when the countdown runs out, then draws a new 45
                // to 75 second wait.
                if (hazardTimer < 0) {
                    menu.PlaySFX(ref environmentData.sfxEventPrimary, plr.transform.position);
                    hazardTimer = 45f + Random.Range(0f, 30f);
                }

                break;
            case IsleEnvironment.eHazard.None:
                break;

        }
    }

    public int GetLastSeed() {
        return lastSeed;
    }

    public float GetLastDifficulty() {
        return lastDifficulty;
    }

    public IsleEnvironment GetEnvironmentData() {
        return environmentData;
    }

    /// <summary>
    /// Rebuilds a stored island from its index, seed, difficulty and obelisk value.
    /// </summary>
    public void Generate(Island isle) {
        Generate(isle.idx, isle.seed, isle.difficulty, isle.obelisk);
    }

    /// <summary>
    /// Flushes the old island, settles seed and difficulty, seeds Random, chooses environment and
    /// theme, builds heights, mesh, collider and texture, then places the player, watchman,
    /// optional hunter, plants and obelisk. A negative difficulty is replaced by a random one; a
    /// negative seed takes the next sequential seed.
    /// </summary>
    public void Generate(int island_id, int seed, float difficulty, int obelisk = -1, bool forceDaytime = false) {

        this.Flush();

        // This draw happens before Random.InitState below, so a randomized difficulty does not
        // follow from the seed.
        if (difficulty < 0) {
            difficulty = Random.Range(0f, 1f);
        }

        bool keepCell = true;

        Debug.Log("Generate island from seed " + seed);
        // Example: with lastSeed 7, seed -1 becomes 7 and lastSeed becomes 8. Only explicit seeds
        // leave keepCell set, which enables the player-start scan further down.
        if (seed < 0) {
            seed = lastSeed++;
            keepCell = false;
        } else {
            lastSeed = seed;
        }

        lastDifficulty = difficulty;

        // The last island's mesh and texture are released before new ones are made.
        Destroy(mesh);
        mesh = new Mesh();
        mesh.name = "Island_"+seed;
        mf.mesh = mesh;

        // The collider is given the still-empty mesh here and reassigned once the geometry is
        // filled in.
        mc.sharedMesh = mesh;
        mc.material = physMaterial;

        // From here on every Random draw in this call follows from the seed, so the same seed and
        // difficulty rebuild the same terrain, colors and placements.
        Random.InitState(seed);

        // Passing 0 when forceDaytime is set falls below the 0.025 cut in SetRandomEnvironment,
        // which forces environment 0.
        SetRandomEnvironment(forceDaytime ? 0f : difficulty, obelisk >= 0);

        themeIndex = 0;
        if (environmentData.hazard == IsleEnvironment.eHazard.EnergyDrain) {
            themeIndex = 1;
        }

        // Shifts the noise window so each seed samples a different patch of Perlin noise; both
        // octaves use the same offset.
        float offsetX = Random.Range(-1000f, 1000f);
        float offsetY = Random.Range(-1000f, 1000f);

        float pscale1 = Random.Range(octaves[0].x, octaves[0].y);
        float pscale2 = Random.Range(octaves[1].x, octaves[1].y);
        float amp1 = octaves[0].z;
        float amp2 = octaves[1].z;

        // One more row and column than cells, so each cell has all four corners.
        heights = new float[(size + 1) * (size + 1)];

        // Six vertices per cell with none shared between cells, so each triangle carries its own
        // normal and the terrain is flat shaded; the indices map one-to-one onto these vertices.
        Vector3[] verts = new Vector3[size * size * 6];
        Vector3[] normals = new Vector3[size * size * 6];
        Vector2[] uvs = new Vector2[size * size * 6];
        int[] indices = new int[size * size * 6];

        cells = new Cell[size * size];

        Debug.Log("Generate(): Allocated " + (size * size * 4) + " verts and " + (size * size * 6) + " indices.");

        float v = 0f;
        Vector2 center = new Vector2(size * 0.5f, size * 0.5f);
        Vector2 p = Vector2.zero;

        //Are we low or high?
        float shapeTest = Random.Range(0f, 100f);
        
        // Cubed in the sea-level drop below, so the drop shrinks quickly as difficulty rises.
        float inv_difficulty = 1f - difficulty;

        // First pass: one height per corner, from noise, difficulty, island outline, edge ring and
        // quantization.
        for (int y = 0; y < size + 1; y++) {
            for (int x = 0; x < size + 1; x++) {


                // p is offset half a cell, so delta runs from a point between corners to the map
                // center.
                p.x = x + 0.5f;
                p.y = y + 0.5f;

                Vector2 delta = p - center;

                // Mathf.PerlinNoise gives values around 0 to 1, so this octave contributes roughly
                // 0 to amp1.
                v = (Mathf.PerlinNoise(x / pscale1 + offsetX, y / pscale1 + offsetY) * amp1);
                if (useSecondOctave) {
                    v += (Mathf.PerlinNoise(x / pscale2 + offsetX, y / pscale2 + offsetY) * amp2);
                }

                // Harder islands get taller relief: the noise is scaled by 0.7 at difficulty 0 up
                // to 1.6 at difficulty 1.
                v *= Mathf.Lerp(0.7f, 1.6f, difficulty);

                // Lowers easy islands: the drop works out to 5 * (1 - difficulty)³, so 5 at
                // difficulty 0, 0.625 at 0.5 and 0 at 1.
                v-=Mathf.Lerp(5f, 0f, 1 - (inv_difficulty*inv_difficulty*inv_difficulty));

                // shapeTest, drawn once per island, picks the outline: below 50 the falloff uses
                // plain distance from the center, giving a round island; 50 and above uses the
                // squarer distance in the other branch.
                if (shapeTest < 50) {
                    // s is 0 at the center and reaches 1 at half the map width; corners beyond
                    // that radius clamp to 1.
                    float s = Mathf.Clamp(delta.magnitude / (size * 0.5f), 0, 1f);
                    //[0-20]==Pit,[20-50]=Dip
                    if(shapeTest < 20) {
                        // Blends the noise toward a fixed depth at the rim: at s = 0 v is
                        // unchanged, at s = 1 it becomes -1 here and -5 in the other branch.
                        // Example: v = 4 and s = 0.5 give 4 * 0.75 - 0.25 = 2.75.
                        v *= (1 - (s * s));
                        v -= 1 * ((s * s));
                    } else {
                        v *= (1 - (s * s));
                        v -= 5 * ((s * s));
                    }

                    // Very easy islands are flattened further toward the rim by (1 - s).
                    if (difficulty < 0.25) {
                        v *= (1 - s);
                    }

                } else {
                    // Averages Euclidean and Chebyshev distance, so contours sit between a circle
                    // and a square. Example: delta (10, 10) gives (14.14 + 10) / 2 ≈ 12.07.
                    float d = (delta.magnitude+Mathf.Max(Mathf.Abs(delta.x), Mathf.Abs(delta.y)))*0.5f;
                    float s = Mathf.Clamp(d / (size * 0.5f), 0, 1f);
                    //(50-70)=Steppe,[70-100]=Ridge
                    if (shapeTest < 70) {
                        v *= (1 - (s * s));
                        v -= 1 * ((s * s));
                    } else {
                        v *= (1 - (s * s));
                        v -= 5 * ((s * s));
                    }

                    if (difficulty < 0.25) {
                        v *= (1 - s);
                    }
                }

                // The ring covers corner rows and columns 0 and 1 and the last one, size, so the
                // outermost cells always keep a zero corner and never count as flat.
                if(x <= 1 || y <= 1 || x >= size || y >= size) {
                    //Cap edges to force an ocean ring
                    v = 0;
                }

                // Halved, then floored when quantizing. Example: 3.7 becomes 1.85 and then 1,
                // stored as 1.2; -0.3 becomes -0.15 and then -1, stored as -1.2.
                v *= 0.5f;

                if (quantizeLandscapes) {
                    //Quantization, to get most terrain at whole steps.
                    v = Mathf.Floor(v);
                }

                heights[(y * (size + 1)) + x] = v * quantizeHeight;
            }
        }

        //Find highest point on map, and raise it by 1:
        int highestX = 64 / 2;
        // The scan keeps the first strictly higher corner, x outer and y inner, so ties go to the
        // lowest x, then the lowest y. If no corner rises above 0, the fixed default (32, 32) is
        // the one raised.
        int highestY = 64 / 2;
        float highestV = 0f;
        for (int x = 0; x < size + 1; x++) {
            for (int y = 0; y < size + 1; y++) {
                if(heights[(y * (size + 1)) + x] > highestV) {
                    highestV = heights[(y * (size + 1)) + x];
                    highestX = x;
                    highestY = y;
                }
            }
        }
        // 1 is less than one terrain step, so this corner becomes the single highest point even
        // where a whole terrace shares the old maximum.
        heights[(highestY * (size + 1)) + highestX] += 1f;

        //Create the cells, and raise each height to the highest of its neighbours.
        for (int y = 0; y < size; y++) {
            for (int x = 0; x < size; x++) {

                if (cells[(y * size) + x] == null) {
                    cells[(y * size) + x] = new Cell();
                }
                cells[(y * size) + x].Init();

                // Rows and columns run upward and each corner reads only corners not yet changed,
                // so every corner outside the last row and column ends as the maximum of its own
                // original value and the three originals above and to the right of it. Raised
                // ground thus spreads one step toward lower x and y. Example: a 2 by 2 block of 0,
                // 1.2, 0, 0 lifts the first corner to 1.2.
                if (heights[(y * (size + 1)) + x] < heights[(y * (size + 1)) + x + 1]) {
                    heights[(y * (size + 1)) + x] = heights[(y * (size + 1)) + x + 1];
                }
                if (heights[(y * (size + 1)) + x] < heights[((y + 1) * (size + 1)) + x]) {
                    heights[(y * (size + 1)) + x] = heights[((y + 1) * (size + 1)) + x];
                }
                if (heights[(y * (size + 1)) + x] < heights[((y + 1) * (size + 1)) + x + 1]) {
                    heights[(y * (size + 1)) + x] = heights[((y + 1) * (size + 1)) + x + 1];
                }
            }
        }

        // Maps the whole grid onto the texture, one texel per cell.
        float uvScale = 1f / size;
        for (int y = 0; y < size; y++) {
            for (int x = 0; x < size; x++) {

                int idx = x + (size * y);
                
                // Slots 0 to 3 hold the cell's corners (x,y), (x+1,y), (x,y+1), (x+1,y+1); slots 4
                // and 5 copy two of them to close the second triangle.
                verts[(idx * 6) + 0] = new Vector3(x, heights[x + ((y) * (size + 1))], y);
                verts[(idx * 6) + 1] = new Vector3(x + 1, heights[x + 1 + (y) * (size + 1)], y);
                verts[(idx * 6) + 2] = new Vector3(x, heights[x + ((y + 1) * (size + 1))], y + 1);
                verts[(idx * 6) + 3] = new Vector3(x + 1, heights[(x + 1) + ((y + 1) * (size + 1))], y + 1);

                uvs[(idx * 6) + 0] = new Vector2(x * uvScale, y * uvScale);
                uvs[(idx * 6) + 1] = new Vector2((x + 1) * uvScale, y * uvScale);
                uvs[(idx * 6) + 2] = new Vector2(x * uvScale, (y + 1) * uvScale);
                uvs[(idx * 6) + 3] = new Vector2((x + 1) * uvScale, (y + 1) * uvScale);

                Vector3 n1;
                Vector3 n2;
                Vector3 toCenter;
                // Picks the diagonal that splits the quad: when corners 1 and 2 differ, triangles
                // 0-2-1 and 1-2-3 share the 1-2 diagonal; when they match, triangles 0-3-1 and
                // 2-3-0 share the 0-3 diagonal.
                if (heights[x + 1 + ((y) * (size + 1))] != heights[(x) + (y + 1) * (size + 1)]) {

                    verts[(idx * 6) + 4] = verts[(idx * 6) + 1];
                    verts[(idx * 6) + 5] = verts[(idx * 6) + 2];

                    uvs[(idx * 6) + 4] = uvs[(idx * 6) + 1];
                    uvs[(idx * 6) + 5] = uvs[(idx * 6) + 2];

                    toCenter = verts[(idx * 6) + 5] - verts[(idx * 6) + 4];

                    indices[(idx * 6) + 0] = ((idx * 6) + 0);
                    indices[(idx * 6) + 1] = ((idx * 6) + 2);
                    indices[(idx * 6) + 2] = ((idx * 6) + 1);
                    n1 = verts[(idx * 6) + 1] - verts[(idx * 6) + 0];

                    indices[(idx * 6) + 3] = ((idx * 6) + 4);
                    indices[(idx * 6) + 4] = ((idx * 6) + 5);
                    indices[(idx * 6) + 5] = ((idx * 6) + 3);
                    n2 = verts[(idx * 6) + 2] - verts[(idx * 6) + 3];

                    // Normals are cross products of two edges and are not normalized. For a flat
                    // cell n1 = (1,0,0) and -toCenter = (1,0,-1), giving (0,1,0); the second
                    // triangle also gives (0,1,0).
                    Vector3 n = Vector3.Cross(n1, -toCenter);
                    normals[(idx * 6) + 0] = n;
                    normals[(idx * 6) + 1] = n;
                    normals[(idx * 6) + 2] = n;
                    n = Vector3.Cross(n2, toCenter);
                    normals[(idx * 6) + 3] = n;
                    normals[(idx * 6) + 4] = n;
                    normals[(idx * 6) + 5] = n;


                } else {

                    verts[(idx * 6) + 4] = verts[(idx * 6) + 3];
                    verts[(idx * 6) + 5] = verts[(idx * 6) + 0];

                    uvs[(idx * 6) + 4] = uvs[(idx * 6) + 3];
                    uvs[(idx * 6) + 5] = uvs[(idx * 6) + 0];

                    toCenter = verts[(idx * 6) + 5] - verts[(idx * 6) + 4];

                    indices[(idx * 6) + 0] = ((idx * 6) + 0);
                    indices[(idx * 6) + 1] = ((idx * 6) + 3);
                    indices[(idx * 6) + 2] = ((idx * 6) + 1);
                    n1 = verts[(idx * 6) + 3] - verts[(idx * 6) + 1];

                    indices[(idx * 6) + 3] = ((idx * 6) + 2);
                    indices[(idx * 6) + 4] = ((idx * 6) + 4);
                    indices[(idx * 6) + 5] = ((idx * 6) + 5);
                    n2 = verts[(idx * 6) + 4] - verts[(idx * 6) + 2];

                    // Here slots 0, 1 and 3 form the first triangle and 2, 4 and 5 the second, so
                    // normals go to those groups. On flat ground n1 = (0,0,1) and -toCenter =
                    // (1,0,1) again give (0,1,0).
                    Vector3 n = Vector3.Cross(n1, -toCenter);
                    normals[(idx * 6) + 0] = n;
                    normals[(idx * 6) + 1] = n;
                    normals[(idx * 6) + 3] = n;
                    n = Vector3.Cross(n2, toCenter);
                    normals[(idx * 6) + 2] = n;
                    normals[(idx * 6) + 4] = n;
                    normals[(idx * 6) + 5] = n;
                }
            }
        }
        
        // Vertices are assigned before triangles, so each index already has a vertex to refer to.
        mesh.vertices = verts;
        mesh.normals = normals;
        mesh.uv = uvs;
        mesh.triangles = indices;
        
        mf.mesh = mesh;

        // Clearing and reassigning makes the collider take up the newly filled geometry of the
        // mesh it already held.
        mc.sharedMesh = null;
        mc.sharedMesh = mesh;
        
        Destroy(tex);
        tex = new Texture2D(size, size, TextureFormat.ARGB32, false);
        tex.wrapMode = TextureWrapMode.Clamp;

        // Theme colors are jittered by ±0.15 in hue, saturation and value for the two checker
        // colors, and by ±0.3 for rock.
        float tweak = 0.15f;

        float tH, tS, tV;

        Color.RGBToHSV(themes[themeIndex].colorCheckA, out tH, out tS, out tV);
        Color32 ca = Random.ColorHSV(tH - tweak, tH + tweak, tS - tweak, tS + tweak, tV - tweak, tV + tweak);

        Color.RGBToHSV(themes[themeIndex].colorCheckB, out tH, out tS, out tV);
        Color32 cb = Random.ColorHSV(tH - tweak, tH + tweak, tS - tweak, tS + tweak, tV - tweak, tV + tweak);

        tweak *= 2f;

        Color.RGBToHSV(themes[themeIndex].colorRock, out tH, out tS, out tV);
        Color32 cRock = Random.ColorHSV(tH - tweak, tH + tweak, tS - tweak, tS + tweak, tV - tweak, tV + tweak);

        // Highest flat cell so far; the watchman goes there. If no cell is flat it stays at (0,
        // 0).
        int peakX = 0;
        int peakY = 0;
        float peakH = 0f;
        Vector3 groundPos;
        
        List<Cell> flatCells = new List<Cell>();
        for (int x = 0; x < this.size; x++) {
            for (int y = 0; y < this.size; y++) {
                // Resets each cell to an empty Null cell with energy 0 before anything is placed.
                SetCell(cells[(y * size) + x], Cell.eType.Null, true);
                float h = heights[(y * (size + 1)) + x];

                // Checkerboard by parity of x + y; non-flat cells are painted over with rock
                // below.
                if (((x + y) & 1) == 0) {
                    tex.SetPixel(x, y, ca);
                } else {
                    tex.SetPixel(x, y, cb);
                }

                // A cell is flat only when all four corners share one height of at least 1, which
                // excludes sea level and below. Example: corners all at 1.2 give a flat cell with
                // ground at (x + 0.5, 1.2, y + 0.5); one corner at 2.4 makes it rock.
                if (h != heights[(y * (size + 1)) + x + 1] || h != heights[((y + 1) * (size + 1)) + x] || h != heights[((y + 1) * (size + 1)) + x + 1] || h < 1f) {
                    tex.SetPixel(x, y, cRock);
                    cells[(y * size) + x].flat = false;
                } else {
                    groundPos.x = x + 0.5f;
                    groundPos.z = y + 0.5f;
                    groundPos.y = h;
                    cells[(y * size) + x].flat = true;
                    
                    cells[(y * size) + x].SetGroundPos(groundPos);
                    // Every flat cell has h >= 1, so the first flat cell always beats the starting
                    // 0; ties keep the cell found first.
                    if(h > peakH) {
                        peakH = h;
                        peakX = x;
                        peakY = y;
                    }

                    flatCells.Add(cells[(y * size) + x]);
                }
            }
        }

        // Uploads the SetPixel changes to the GPU.
        tex.Apply();

        // Point filtering keeps each cell a hard-edged square of color.
        tex.filterMode = FilterMode.Point;
        // Set on the renderer's material, which SetRandomEnvironment replaced with the
        // environment's landscape material earlier in this call.
        mr.material.mainTexture = tex;
        
        // Orders the flat cells by Cell's own comparison, lowest ground first. The player start and
        // the plant picks both depend on that order.
        flatCells.Sort();

        // Index into the sorted flat cells. The player is placed by casting the chosen cell's
        // ground x and z to int, which gives back its grid coordinates: ground (12.5, h, 30.5)
        // gives cell (12, 30).
        int playerIdx = 0;
        if (keepCell) {
            // Walks the sorted flat cells until one has an empty cell in view within range. If
            // none has, the player starts on the first cell, as on islands without keepCell.
            while (playerIdx < flatCells.Count) {
                Cell c = flatCells[playerIdx];
                // Looks for an empty flat cell with ground from 0.1 below to 2 above the
                // candidate's, from whose eye point 1.8 up the candidate itself is in clear view.
                Cell c2 = this.ScanForEmptyCellNearby(this.GetGroundPosPure(c).y - 0.1f, this.GetGroundPosPure(c).y+2, this.GetGroundPosPure(c), 256, true);
                if (c2 != null) {
                    break;
                } else {
                    playerIdx++;
                }
            }
            if (playerIdx == flatCells.Count) {
                playerIdx = 0;
            }
        } else {
            playerIdx = 0;
        }
        //Place the player
        SetCell((int)flatCells[playerIdx].GetGroundPos().x, (int)flatCells[playerIdx].GetGroundPos().z, Cell.eType.Player, true);

        //Place the watchman on the highest flat point of the island
        SetCell(peakX, peakY, Cell.eType.Watchman, true);

        //If the difficulty is high enough, generate a hunter on high ground away from the watchman
        if (difficulty + (seed % 10)*0.01f> HunterThreshold) {
            // -99.9 lets any flat cell win. The scores below subtract a penalty near the watchman,
            // so the hunter favours high flat cells at least 20 cells from it.
            peakH = -99.9f;
            Vector2 watchmanPos = new Vector2(peakX, peakY);
            Vector2 scanPos = new Vector2(0, 0);
            for (int x = 0; x < this.size; x++) {
                for (int y = 0; y < this.size; y++) {
                    if (this.cells[(y * size) + x].flat) {
                        scanPos.x = x;
                        scanPos.y = y;
                        float h = heights[(y * (size + 1)) + x];
                        // Penalty is 0.05 * (400 - distance²) within 20 cells and 0 beyond.
                        // Example: 10 cells away costs 0.05 * 300 = 15 height units; the
                        // watchman's own cell costs 20.
                        float q = 0.05f * Mathf.Max(0, (400 - (scanPos - watchmanPos).sqrMagnitude));
                        h -= q;
                        if (h > peakH) {
                            peakH = h;
                            peakX = x;
                            peakY = y;
                        }
                    }
                }
            }
            SetCell(peakX, peakY, Cell.eType.Hunter, true);
        }

        //Place our saplings and trees
        int numCairns = 40 - (int)(difficulty * 20f);

        // numCairns is 40 at difficulty 0, 30 at 0.5 and 20 at 1, as the cast truncates. Half of
        // it, by the shift, is the sapling count: 20, 15, 10; a quarter is the tree count: 10, 7,
        // 5.
        for (int i = 0; i < numCairns >> 1; i++) {
            // The start is drawn only from the first Count-10 entries (always the first entry on
            // islands with 10 or fewer flat cells), and the walk wraps to find a Null cell. Once
            // no Null cell is left, no more plants are placed.
            if (!flatCells.Exists(x => x.type == Cell.eType.Null)) {
                break;
            }
            // The int overload of Random.Range excludes the upper bound; sorting put the lowest
            // ground first, so the starting point skips the 10 highest flat cells.
            int idx = Random.Range(0, Mathf.Max(0, flatCells.Count - 10));
            Cell c = flatCells[idx];
            while (c.type != Cell.eType.Null) {
                idx++;
                if(idx >= flatCells.Count) {
                    idx = 0;
                }
                c = flatCells[idx];
            }
            SetCell(c, Cell.eType.Sapling, true);
        }
        // Trees use the same pick-and-walk as saplings, on cells still Null.
        for (int i = 0; i < (numCairns>>2); i++) {
            if (!flatCells.Exists(x => x.type == Cell.eType.Null)) {
                break;
            }
            int idx = Random.Range(0, Mathf.Max(0, flatCells.Count - 10));
            Cell c = flatCells[idx];
            while (c.type != Cell.eType.Null) {
                idx++;
                if (idx >= flatCells.Count) {
                    idx = 0;
                }
                c = flatCells[idx];
            }
            SetCell(c, Cell.eType.Tree, true);
        }

        //Place our obelisk
        if (menu.IsObeliskPresent(island_id)) {
            // The obelisk goes near the point opposite the player through the map center. Example
            // on a 64 grid: player ground (10.5, 20.5) mirrors to (53.5, 43.5). The search ignores
            // line of sight and accepts ground strictly between 0 and 9999; if nothing is found,
            // no obelisk is placed.
            Vector3 middle = new Vector3(size * 0.5f, 0, size * 0.5f);
            Vector3 playerPos = new Vector3(flatCells[playerIdx].GetGroundPos().x, 0, flatCells[playerIdx].GetGroundPos().z);
            playerPos -= middle;
            playerPos *= -1f;
            playerPos += middle;
            Cell c = ScanForEmptyCellNearby(0, 9999, playerPos, 256, false);
            if (c != null) {
                SetCell(c, Cell.eType.Obelisk, true);
            }
        }
    }

    /// <summary>
    /// Picks and activates one environment for the island, using Random after Generate has seeded
    /// it. With obelisk set, a draw equal to the Obelisk hazard's value is redrawn from all but the
    /// last entry.
    /// </summary>
    public void SetRandomEnvironment(float difficulty, bool obelisk) {
        int idx = Random.Range(0, environments.Length);
        if(obelisk && idx == (int)IsleEnvironment.eHazard.Obelisk) {
            idx = Random.Range(0, environments.Length-1);
        }
        
        // The draws above still happen, so later draws in Generate stay in step whatever the
        // difficulty.
        if (difficulty < 0.025f) {
            idx = 0;
        }

        // Only the chosen entry's scene object and particles stay active; null entries are
        // skipped.
        for (int i = 0; i < environments.Length; i++) {
            if (environments[i].environment != null) {
                environments[i].environment.SetActive(i == idx);
            }
            if (environments[i].particles != null) {
                environments[i].particles.SetActive(i == idx);
            }
        }
        // Fog, landscape material and environmentData all come from the same entry.
        RenderSettings.fogColor = environments[idx].fogColor;
        RenderSettings.fogDensity = environments[idx].fogDensity;
        mr.material = environments[idx].landscapeMtl;
        environmentData = environments[idx];
    }

    /// <summary>
    /// World position of a cell's ground, including the island's current offset. Player and totem
    /// cells are raised by their rock stack unless adjustForStack is false; other types ignore the
    /// flag.
    /// </summary>
    public Vector3 GetGroundPos(Cell c, bool adjustForStack = true) {
        if (c.type == Cell.eType.Player) {
            float adjust = GetTotemStackHeight(c.energy);
            Vector3 v = c.GetGroundPos() + this.gameObject.transform.position;
            if (adjustForStack) {
                v.y += adjust;
            }
            return v;
        } else if (c.type == Cell.eType.Totem) {
            float adjust = GetTotemStackHeight(c.energy);
            Vector3 v = c.GetGroundPos() + this.gameObject.transform.position;
            if (adjustForStack) {
                v.y += adjust;
            }
            return v;
        } else {
            return c.GetGroundPos() + this.gameObject.transform.position;
        }
    }

    /// <summary>
    /// Ground position plus island offset, never adjusted for stacks; used for sight tests, height
    /// checks and effects.
    /// </summary>
    public Vector3 GetGroundPosPure(Cell c) {
        return c.GetGroundPos() + this.gameObject.transform.position;
    }

    public enum eLOS {
        Clear,          //We can see the cell
        PartialCover,   //The base is blocked, but the highest possible height is clear
        Hidden          //LOS is blocked. Height does not matter.
    }

    //Pooling system ////////////////////
    //////////////////////////////////////

    Pool[] pools;

    /// <summary>
    /// Takes an object from the pool for the type and places it under parent at the given world
    /// position and rotation. Trees and totems share the Sapling pool, so a growing plant can keep
    /// its object. Returns null when the type has no pool or FindUnused gives nothing.
    /// </summary>
    public GameObject Spawn(Cell.eType type, Vector3 pos, Quaternion quat, Transform parent) {
        if (type == Cell.eType.Tree || type == Cell.eType.Totem) {
            //Auto promote or demote trees or totems
            type = Cell.eType.Sapling;
        }

        if (pools[(int)type] != null) {
            GameObject g = pools[(int)type].FindUnused();
            if (g) {
                g.transform.SetParent(parent);
                g.transform.SetPositionAndRotation(pos, quat);
                g.SetActive(true);
                return g;
            }
        } else {
            Debug.LogError("Attempted to spawn from empty pool!");
        }
        return null;
    }

    /// <summary>
    /// Deactivates only; the object is not destroyed and keeps its parent.
    /// </summary>
    public void Despawn(GameObject obj) {
        obj.SetActive(false);
    }

    //Climate gamefield control /////////
    //////////////////////////////////////
    
    public void SetCell(int x, int y, Cell.eType t, bool init) {
        // x and y must be in 0..size-1; this overload does no bounds check.
        Cell c = cells[(y * size) + x];
        SetCell(c, t, init);
    }

    /// <summary>
    /// Changes a cell's type; nothing happens unless the type differs or init is set. Outside init,
    /// moving between Sapling, Tree and Totem keeps the existing object and changes only its
    /// animation, since all three use the same pooled object; every other change despawns the old
    /// object and spawns a new one.
    /// </summary>
    public void SetCell(Cell c, Cell.eType t, bool init = false) {

        Cell.eType oldType = c.type;
        if (oldType != t || init) {
            bool replaceOccupier = true;

            //Don't replace in these cases
            if (!init) {
                if (t == Cell.eType.Totem) {
                    if (oldType == Cell.eType.Tree || oldType == Cell.eType.Sapling) {
                        replaceOccupier = false;
                    }
                }
                if (t == Cell.eType.Tree) {
                    if (oldType == Cell.eType.Totem || oldType == Cell.eType.Sapling) {
                        replaceOccupier = false;
                    }
                }
                if (t == Cell.eType.Sapling) {
                    if (oldType == Cell.eType.Tree || oldType == Cell.eType.Totem) {
                        replaceOccupier = false;
                    }
                }
            }

            Quaternion quat = new Quaternion();
            // A random yaw for trees, saplings, rocks, obelisks and cairns. It is drawn on every
            // call that gets this far, whether used or not.
            quat.eulerAngles = new Vector3(0f, Random.Range(0f, 360f), 0f);
            if(c.occupier != null && replaceOccupier) {
                Despawn(c.occupier);
                c.occupier = null;
            }

            //Cleanup the old before placing the new
            switch (oldType) {
                // Leaving the watchman type, for example when a drained watchman turns Null, ends
                // the level.
                case Cell.eType.Watchman:
                    menu.SetState(MenuManager.eState.LevelComplete, 1);
                    break;
                case Cell.eType.Cairn:
                    break;
                // The lore choice reads the energy before the new type's setup can reset it: an
                // obelisk fed past 2 in FeedCell still has energy above 1.95 and gets lore entry
                // 0, one drained to 0 or below gets entry 1.
                case Cell.eType.Obelisk:
                    string lore = null;
                    if (c.energy >= 1.95f) {
                        lore = menu.GetCurrentSave().FindLore(menu.GetActiveIsland(), 0);
                    } else {
                        lore = menu.GetCurrentSave().FindLore(menu.GetActiveIsland(), 1);
                    }
                    
                    menu.RequestMessage(c, lore, null);
                    break;
                default:
                    break;
            }

            // The type is set before spawning because GetGroundPos reads it to add the stack
            // height for Player and Totem cells.
            c.type = t;
            
            // Init energies: Player, Hound and Totem 3, Watchman and Hunter 5, Tree 2, Sapling,
            // Rock, Obelisk and Cairn 1, Null 0. Outside init the cell keeps its current energy.
            switch (t) {
                // Moves the scene player onto the cell's stacked ground. The old position is read
                // first so the cell left behind can be found.
                case Cell.eType.Player:
                    Vector3 oldPos = player.transform.position;
                    Vector3 newPos = GetGroundPos(c);
                    player.transform.position = newPos;
                    c.occupier = Spawn(Cell.eType.Player, newPos, Quaternion.identity, this.gameObject.transform);
                    if (init) {
                        c.energy = 3;
                    } else {

                        //Replace the old cell with a totem
                        Cell cOld = GetCellAtPosition(oldPos);
                        // The cell the player leaves becomes a totem that keeps its existing
                        // energy.
                        if(cOld != null) {
                            SetCell(cOld, Cell.eType.Totem, false);
                        }

                        //If we're in gameplay mode, put the player on this cell
                        if (menu.GetState() == MenuManager.eState.Gameplay) {
                            // In gameplay the view turns to the cell just left, 1.8 above its
                            // stacked ground, and components on the player get OnTeleport.
                            AnnwnFirstPersonController fps = player.GetComponent<AnnwnFirstPersonController>();
                            if(fps != null) {
                                //Set the camera to look at the old cell
                                Vector3 look = GetGroundPos(cOld);
                                look.y += 1.8f;
                                fps.LookAt(look);
                                fps.gameObject.BroadcastMessage("OnTeleport");
                            }
                            // Tops the player up to at least 1 energy: 0.4 becomes 1, while 1.5 is
                            // left alone.
                            float e = menu.playerPicker.GetEnergy();
                            if (e < 1f) {
                                menu.playerPicker.AdjustEnergy(1f - e);
                            }
                        }
                    }
                    break;
                case Cell.eType.Watchman:
                    if (init) {
                        c.energy = 5;
                    }
                    c.occupier = Spawn(Cell.eType.Watchman, GetGroundPos(c), Quaternion.identity, this.gameObject.transform);
                    break;
                case Cell.eType.Hunter:
                    if (init) {
                        c.energy = 5;
                    }
                    c.occupier = Spawn(Cell.eType.Hunter, GetGroundPos(c), Quaternion.identity, this.gameObject.transform);
                    break;
                case Cell.eType.Hound:
                    if (init) {
                        c.energy = 3;
                    }
                    c.occupier = Spawn(Cell.eType.Hound, GetGroundPos(c), Quaternion.identity, this.gameObject.transform);

                    break;
                case Cell.eType.Totem:
                    if (init) {
                        c.energy = 3;
                    }
                    if (replaceOccupier) {
                        c.occupier = Spawn(Cell.eType.Totem, GetGroundPos(c), Quaternion.identity, this.gameObject.transform);
                    }
                    // Totem weight is energy minus 2, so a fresh totem at 3 shows fully grown; the
                    // tree and sapling cases below subtract 1 and 0 for the same effect.
                    SetAnimProgress(c, c.energy-2);
                    break;
                case Cell.eType.Tree:
                    if (init) {
                        c.energy = 2;
                    }
                    if (replaceOccupier) {
                        c.occupier = Spawn(Cell.eType.Totem, GetGroundPos(c), quat, this.gameObject.transform);
                    }
                    SetAnimProgress(c, c.energy - 1);
                    break;
                case Cell.eType.Sapling:
                    if (init) {
                        c.energy = 1;
                    }
                    if (replaceOccupier) {
                        c.occupier = Spawn(Cell.eType.Totem, GetGroundPos(c), quat, this.gameObject.transform);
                    }
                    SetAnimProgress(c, c.energy);
                    break;
                case Cell.eType.Rock:
                    if (init) {
                        c.energy = 1;
                    }
                    int idx = Random.Range(0, themes[themeIndex].rocks.Length);
                    c.occupier = Spawn(Cell.eType.Rock, GetGroundPos(c), quat, this.gameObject.transform);
                    break;
                case Cell.eType.Obelisk:
                    if (init) {
                        c.energy = 1;
                    }
                    c.occupier = Spawn(Cell.eType.Obelisk, GetGroundPos(c), quat, this.gameObject.transform);
                    break;
                case Cell.eType.Cairn:
                    if (init) {
                        c.energy = 1;
                    }
                    c.occupier = Spawn(Cell.eType.Cairn, GetGroundPos(c), quat, this.gameObject.transform);
                    break;
                case Cell.eType.Null:
                    if (init) {
                        c.energy = 0;
                    }
                    break;
                default:
                    Debug.LogError("Unhandled type!");
                    break;
            }

            // Null cells need no visuals. For plants, UpdateCellVisuals may call SetCell again
            // with the stage its energy implies; a repeat call with the same type and no init does
            // nothing, which ends the chain.
            if (c.type != Cell.eType.Null) {
                UpdateCellVisuals(c);
            }
        }
    }

    /// <summary>
    /// Adds energy to an empty cell, plant, totem, cairn or obelisk and returns old minus new
    /// energy, the negative of the amount added: feeding 0.3 returns -0.3. Other types take nothing
    /// and return 0.
    /// </summary>
    public float FeedCell(Cell c, float feedAmount) {
        switch (c.type) {
            case Cell.eType.Null:
            case Cell.eType.Sapling:
            case Cell.eType.Tree:
            case Cell.eType.Totem:
                float old = c.energy;
                c.energy += feedAmount;
                // A ripple plays each time energy rises past 0.5, 1.5 or 2.5. Passing 2.5 marks
                // one tutorial tip done, and any feed that leaves energy above 3.5 marks another.
                if(c.energy > 0.5f && old < 0.5f) {
                    menu.fx.TriggerOneShot(Cell.eType.fxThresholdRipple, GetGroundPosPure(c), Quaternion.identity, null);
                }
                if (c.energy > 1.5f && old < 1.5f) {
                    menu.fx.TriggerOneShot(Cell.eType.fxThresholdRipple, GetGroundPosPure(c), Quaternion.identity, null);
                }
                if (c.energy > 2.5f && old < 2.5f) {
                    menu.fx.TriggerOneShot(Cell.eType.fxThresholdRipple, GetGroundPosPure(c), Quaternion.identity, null);
                    menu.SetTutorialComplete(TutorialMessage.eTip.Upgrade123);
                }
                if (c.energy > 3.5f) {
                    menu.SetTutorialComplete(TutorialMessage.eTip.StackRocks);
                }

                // Queues the cell for easing; an empty cell that now has energy turns into a
                // sapling through UpdateCellVisuals.
                this.UpdateCell(c, true);
                return old - c.energy;
            case Cell.eType.Cairn:
            case Cell.eType.Obelisk:
                float old2 = c.energy;
                c.energy += feedAmount;
                this.UpdateCell(c, true);
                // A cairn or obelisk pushed above 2 is cleared to an empty cell with energy 0. For
                // an obelisk, the cleanup in SetCell still sees energy above 1.95 and shows lore
                // entry 0. Feeding input is then locked.
                if (c.energy > 2f) {
                    SetCell(c, Cell.eType.Null, true);
                    menu.playerPicker.LockInputFeeding();
                }
                return old2 - c.energy;
            default:
                return 0f;
        }
    }
    /// <summary>
    /// Takes up to drainAmount from a cell with positive energy and returns the amount taken.
    /// Player cells drain through playerPicker instead of cell energy. Energy may go below 0;
    /// UpdateCellVisuals then turns the cell Null.
    /// </summary>
    public float DrainCell(Cell c, float drainAmount) {
        if (c.energy <= 0f) {
            return 0f;
        } else {
            float drained = 0f;
            if (c.type == Cell.eType.Player) {
                drained = menu.playerPicker.DrainEnergy(drainAmount);
            } else {
                float old = c.energy;
                c.energy -= drainAmount;
                drained = old - c.energy;
            }
            this.UpdateCell(c, true);
            return drained;
        }
    }

    /// <summary>
    /// Ticks each easing cell every frame. activeCells is null until Start runs.
    /// </summary>
    public void Update() {
        if (this.activeCells == null)
            return;

        // Runs backward so removing the current entry does not skip the next one.
        for (int i = activeCells.Count - 1; i >= 0; i--) {
            if (UpdateCell(activeCells[i], false)) {
                activeCells.Remove(activeCells[i]);
            }
        }
    }

    //Returns the height we should have above the base ground height to keep points from the totem above ground.
    public float GetTotemStackHeight(float energy) {

        // p is the fractional part, e.g. 0.5 for energy 5.5.
        float p = energy - Mathf.Floor(energy);

        // Rocks start above energy 3; below that the stack height is 0. Example 5.5: two whole
        // rocks add 0.3 + 0.285 = 0.585, then rockStepCurve(0.5) times the next step, 0.27075, is
        // added.
        int rocks = (int)Mathf.Floor(energy - 3);
        if (rocks < 0) {
            return 0f;
        }

        float acc = 0f;
        float step = rockStepHeight;
        while (rocks > 0) {
            rocks--;
            acc += step;
            step *= 0.95f;
        }

        return acc + (rockStepCurve.Evaluate(p) * step);
    }

    /// <summary>
    /// Brings a cell's object in line with its energy: fades, lifts or scales creatures and
    /// markers, turns cells at 0 or below Null, and for plants picks the stage from energy and sets
    /// growth.
    /// </summary>
    public void UpdateCellVisuals(Cell c) {
        Vector3 pos = GetGroundPos(c);

        float p = c.energy - Mathf.Floor(c.energy);

        float weight = 1f;
        float weightGlow = 0f;

        if (c.energy <= 0) {
            SetCell(c, Cell.eType.Null, false);
        } else if (c.type == Cell.eType.Watchman || c.type == Cell.eType.Hunter) {
            // Watchmen and hunters float up one rock step per energy above 1: at 5 they sit 4 *
            // 0.3 = 1.2 above ground.
            c.occupier.transform.position = pos + (Vector3.up * Mathf.Max(0, c.energy-1) * rockStepHeight);
            weight = Mathf.Min(1f, c.energy);
        } else if (c.type == Cell.eType.Hound) {
            // Hounds scale from 0.8 at energy 1 up to 1.0 at energy 3.
            c.occupier.transform.localScale = Vector3.one * (0.8f + (0.2f * (Mathf.Max(0, c.energy - 1)*0.5f)));
            weight = Mathf.Min(1f, c.energy);
        } else if (c.type == Cell.eType.Obelisk) {
            // Obelisks and cairns fade below energy 1 and glow by the energy above 1.
            weight = Mathf.Min(1f, c.energy);
            weightGlow = Mathf.Max(c.energy-1, 0f);
        } else if (c.type == Cell.eType.Cairn) {
            weight = Mathf.Min(1f, c.energy);
            weightGlow = Mathf.Max(c.energy-1, 0f);
        } else if (c.type == Cell.eType.Player) {
            // Player spawns have no pool, so this occupier is null.
            if (c.occupier != null) {
                c.occupier.transform.position = pos;
            }
            weight = 1f;
        } else {
            // Energy below 1 is a sapling, 1 to below 2 a tree, 2 and above a totem; weight is the
            // fraction within the stage, so energy 1.25 shows a tree a quarter grown. From 3 up
            // the totem stays fully grown and its stack height carries the rest.
            if (c.energy < 1f) {
                SetCell(c, Cell.eType.Sapling, false);
                weight = p;
            } else if (c.energy < 2f) {
                SetCell(c, Cell.eType.Tree, false);
                weight = p;
            } else {
                SetCell(c, Cell.eType.Totem, false);
                if (c.energy < 3f) {
                    weight = p;
                } else {
                    weight = 1f;
                }
                // Repositions the totem at its stack-adjusted ground as energy changes.
                c.occupier.transform.position = pos;
            }
        }
        // Plants drive their growth animation; every other type drives the dissolve shader.
        switch (c.type) {
            case Cell.eType.Sapling:
            case Cell.eType.Tree:
            case Cell.eType.Totem:
                SetAnimProgress(c, weight);
                break;
            default:
                SetDissolve(c.occupier, weight, weightGlow);
                break;
        }
    }

    //The cell update ticks 2x before touching an object to not slam it.
    public bool UpdateCell(Cell c, bool touchCells = true) {
        // Queues the cell so Update keeps ticking it until it settles.
        if (!activeCells.Contains(c)) {
            activeCells.Add(c);
        }
        //For a short time, make sure its active
        if (touchCells) {
            c.touchedTicker = 2;
        }

        //Update visuals
        float old = Mathf.RoundToInt(c.energy);

        // After a touch, the touching call and the next tick only count the ticker down; then
        // energy moves toward the nearest whole number at 3 units per second. Example: 2.6 heads
        // to 3 and at 60 frames a second gets there in 8 frames. Mathf.RoundToInt sends halves to
        // the even number, so 2.5 eases to 2.
        if (c.touchedTicker <= 0) {
            c.energy = Mathf.MoveTowards(c.energy, old, Time.deltaTime * 3f);
        } else {
            c.touchedTicker--;
        }

        UpdateCellVisuals(c);

        // True once energy sits on a whole number, which tells Update to drop the cell.
        if (old == c.energy) {
            return true;
        }
        return false;
    }

    //Testing lines of sight to and from cells
    public eLOS TestLineOfSight(Vector3 lookPos, Cell c) {
        // Casts from lookPos to the cell's ground. A miss, a hit on the cell's occupier itself, or
        // a hit point inside the cell counts as Clear.
        Vector3 target = this.GetGroundPosPure(c);

        Vector3 tDir = target - lookPos;

        if (!Physics.Raycast(lookPos, tDir, out var hit, tDir.magnitude)) {
            return eLOS.Clear;
        }
        if (c.occupier != null) {
            if (hit.transform == c.occupier.transform) {
                return eLOS.Clear;
            }
        }
        if (GetCellAtPosition(hit.point) == c) {
            return eLOS.Clear;
        }

        if (c.energy > 3.1f) {
            Debug.Log("Hit " + hit.transform.name);
        }

        // The second ray aims at head height over the cell, 1.8 plus one rock step per energy
        // above 3: 1.8 at energy 3, 2.4 at 5, 0.9 at 0. If that ray gets through by the same
        // tests, the cell is PartialCover; otherwise Hidden.
        tDir = (target + (Vector3.up * (1.8f + ((c.energy - 3) * rockStepHeight)))) - lookPos;

        if (!Physics.Raycast(lookPos, tDir, out hit, tDir.magnitude)) {
            return eLOS.PartialCover;
        }
        if (c.occupier != null) {
            if (hit.transform == c.occupier.transform) {
                return eLOS.PartialCover;
            }
        }

        if (GetCellAtPosition(hit.point) == c) {
            return eLOS.PartialCover;
        }

        return eLOS.Hidden;
    }

    /// <summary>
    /// Finds an empty cell, meaning flat with energy exactly 0 and ground strictly between the
    /// heights given. Tries 100 random cells, then scans every cell, x outer and y inner, returning
    /// the first match; logs an error and returns null if none.
    /// </summary>
    public Cell ScanForEmptyCell(float minHeight = -9999, float maxHeight = 9999) {
        Cell c = null;
        Vector3 sample = Vector3.zero;

        for (int i = 0; i < 100; i++) {
            int x = Random.Range(0, size);
            int y = Random.Range(0, size);
            sample.x = x;
            sample.z = y;
            c = this.GetCellAtPosition(sample);
            Vector3 test = GetGroundPosPure(c);
            if (c != null) {
                if (c.flat) {
                    if (c.energy == 0) {
                        if (test.y > minHeight && test.y < maxHeight) {
                            return c;
                        }
                    }
                }
            }
        }

        for (int x = 0; x < size; x++) {
            for (int y = 0; y < size; y++) {
                sample.x = x;
                sample.z = y;
                c = this.GetCellAtPosition(sample);
                Vector3 test = GetGroundPosPure(c);
                if (c != null) {
                    if (c.flat) {
                        if (c.energy == 0) {
                            if (test.y > minHeight && test.y < maxHeight) {
                                return c;
                            }
                        }
                    }
                }
            }
        }
        Debug.LogError("Failed to find free cell!");
        return null;
    }

    /// <summary>
    /// Returns the nearest empty flat cell to target whose ground lies strictly between minHeight
    /// and maxHeight. With testLOS, a candidate also needs a Clear line of sight from 1.8 above its
    /// ground to the target's cell.
    /// </summary>
    public Cell ScanForEmptyCellNearby(float minHeight, float maxHeight, Vector3 target, float range, bool testLOS) {
        Cell c = null;
        Cell cTarget = GetCellAtPosition(target);

        // Searches square rings of growing radius 2..39 around the target. Only cells on the ring
        // edge are tested, so nearer rings win. Parts of a ring outside the grid are skipped.
        for (int i = 2; i < 40; i++) {
            // Cells within one step of the target are never tried, since the first ring has radius
            // 2.
            for (int x = (int)target.x - i; x <= (int)target.x + i; x++) {
                if (x >= 0 && x < size) {
                    int newX = x - (int)target.x;
                    if (newX < 0) {
                        newX *= -1;
                    }
                    for (int y = (int)target.z - i; y <= (int)target.z + i; y++) {
                        if (y >= 0 && y < size) {
                            int newY = y - (int)target.z;
                            if (newY < 0) {
                                newY *= -1;
                            }
                            // Keeps only the ring edge. Example: target (10, 10) with i = 2 spans
                            // 8..12 on both axes, and the 16 cells with |dx| or |dy| equal to 2
                            // are tested, x outer and y inner.
                            if (newX >= i || newY >= i) {
                                c = this.GetCellAtPosition(x, y);
                                if (c != null) {
                                    Vector3 pos = GetGroundPosPure(c);
                                    if (c.flat) {
                                        if (c.energy == 0) {
                                            if (pos.y > minHeight && pos.y < maxHeight) {
                                                if (testLOS) {
                                                    Vector3 v = pos + (Vector3.up * 1.8f);
                                                    eLOS result = TestLineOfSight(v, cTarget);
                                                    if (result == eLOS.Clear) {
                                                        return c;
                                                    }
                                                } else {
                                                    return c;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Sets the dissolve amount on all materials of this object and, by recursion, of every child.
    /// A positive glow also scales and shows a highlight: glow 0.5 gives scale 2; at 0 the
    /// highlight is left as it is.
    /// </summary>
    void SetDissolve(GameObject go, float weight, float weightGlow) {
        if (go == null)
            return;

        MeshRenderer mr = go.GetComponent<MeshRenderer>();
        if (mr != null) {
            for (int i = 0; i < mr.materials.Length; ++i) {
                Material mat = mr.materials[i];
                mat.SetFloat("_SliceAmount", weight);
            }
        }
        if (weightGlow > 0f) {
            PickableObject po = go.GetComponent<PickableObject>();
            if (po) {
                if (po.highlightObj) {
                    po.highlightObj.transform.localScale = Vector3.one * weightGlow * 4f;
                    po.highlightObj.SetActive(true);
                }
            }
        }

        for (int child = 0; child < go.transform.childCount; ++child) {
            SetDissolve(go.transform.GetChild(child).gameObject, weight, weightGlow);
        }
    }

    /// <summary>
    /// Maps growth onto one 216-unit timeline: sapling 0 to 68, tree 68 to 142, totem 142 to 216
    /// through totemAnimTweak. Example: a tree at weight 0.5 is 68 + 37 = 105, about 0.486 after
    /// dividing. Totems also get a facing offset of 90. c.occupier must not be null.
    /// </summary>
    void SetAnimProgress(Cell c, float weight) {
        float faceDelta = 0f;
        float progress = 0f;
        switch (c.type) {
            case Cell.eType.Totem:
                progress = 142f + (menu.totemAnimTweak.Evaluate(weight) * 74);
                faceDelta = 90f;
                break;
            case Cell.eType.Tree:
                progress = 68f + (weight * 74);
                break;
            case Cell.eType.Sapling:
                progress = (weight * 68);
                break;
            default:
                Debug.LogError("Wrong type to set anim progress on");
                break;
        }
        progress /= 216f;

        FacePlayer fp = c.occupier.GetComponent<FacePlayer>();
        if (fp) {
            fp.delta = faceDelta;
        }

        AnimatorAccessor aa = c.occupier.GetComponent<AnimatorAccessor>();
        if (aa) {
            aa.SetProgress(progress);
        }
    }

    //Cell utilities ////////////////////
    ///////////////////////////////////////
    
    public Cell GetCellAtPosition(Vector3 p) {
        // Truncates x and z to grid coordinates and ignores height. Example: (12.7, h, 30.2) gives
        // cell (12, 30), index 1932 on a 64 grid. The int cast rounds toward zero, so -0.5 still
        // maps to column 0.
        if (this.cells == null)
            return null;

        int x = (int)p.x;
        int y = (int)p.z;

        if(x < 0 || y < 0 || x >= size || y >= size) {
            return null;
        }

        return cells[(y * size) + x];
    }

    public Cell GetCellAtPosition(int x, int y) {
        if (this.cells == null)
            return null;

        if (x < 0 || y < 0 || x >= size || y >= size) {
            return null;
        }

        return cells[(y * size) + x];
    }

    /// <summary>
    /// Only the upper bound is checked, so n must not be negative.
    /// </summary>
    public Cell GetCellAtIndex(int n) {
        if (this.cells == null)
            return null;
        
        if (n >= (size * size)) {
            return null;
        }

        return cells[n];
    }
    //////////////////////////////////////
}

/*
 * Builds side-scrolling tile terrain on each client from a server-chosen seed. The server picks
 * the seed in OnStartServer, and the SyncVar carries it to clients. OnStartClient then builds
 * totalChunkDistance chunks on each side of x = 0, plus a solid dirt chunk past each edge. Each
 * chunk fills the shared mapData and enviromentData fields, and placeTiles instantiates prefabs
 * from them, so each fill must directly precede its placeTiles call. Surface height comes from
 * seeded Perlin noise, while plant placement draws from Random instead of the seed.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.EventSystems;

public class TerrainGeneration : NetworkBehaviour
{
    /// <summary>
    /// Tile codes for mapData; 0 is the array default, so cells left untouched stay air.
    /// </summary>
    const int airID = 0;
    const int grassID = 1;
    const int dirtID = 2;

    /// <summary>
    /// Codes for enviromentData, separate from tile codes; 0 means no plant.
    /// </summary>
    const int treeID = 1;
    const int flowersID = 2;

    public int chunkSize = 50;
    public int totalChunkDistance = 5;

    public GameObject dirt;
    public GameObject grass;

    public GameObject tree;
    public GameObject flowers;

    int[] enviromentData;
    int[,] mapData;

    [SyncVar] int seed;

    public override void OnStartClient()
    {
        // With the defaults 5 and 50, chunks start at x = -250, -200 up to 200, covering -250 to
        // 249; end chunks at -300 and 250 close both sides.
        for (int i = -totalChunkDistance; i < totalChunkDistance; i++)
        {
            createChunk(i * chunkSize, 0);
        }
        createEndChunk(-(totalChunkDistance + 1) * chunkSize, 0);
        createEndChunk((totalChunkDistance) * chunkSize, 0);
    }

    public override void OnStartServer()
    {
        if (isServer)
        {//This is in onstartserver so that it has access to the isserver value for writting
            seed = Random.Range(11111, 100000);
        }
    }

    void createEndChunk(int chunkX, int chunkY)
    {
        mapData = new int[chunkSize, chunkSize];

        for (int x = 0; x < mapData.GetLength(0); x++)
        {
            for (int y = 0; y < mapData.GetLength(1); y++)
            {
                mapData[x, y] = dirtID;
            }
        }

        placeTiles(chunkX, chunkY);
    }

    void createChunk(int chunkX, int chunkY)
    {
        mapData = new int[chunkSize, chunkSize];
        enviromentData = new int[chunkSize];

        int[] surfaceValues = new int[chunkSize];

        int treeChance = Random.Range(0, 30);
        int wildflowerChance = Random.Range(0, 30);

        for (int x = 0; x < mapData.GetLength(0); x++)
        {
            //From topdown.wikia.com/wiki/Procedural_Generation_For_Dummies
            surfaceValues[x] = (int)(getPerlinSample(chunkX + seed, chunkY + seed, x, 0, chunkSize, chunkSize, 1f) * 30);
            surfaceValues[x] += (int)(getPerlinSample(chunkX + seed, chunkY + seed, x, 0, chunkSize, chunkSize, 4f) * 30);
            surfaceValues[x] += (int)(getPerlinSample(chunkX + seed, chunkY + seed, x, 0, chunkSize, chunkSize, 12f) * 30);
            // Three octaves at scales 1, 4 and 12 are each scaled to 30, truncated and averaged;
            // samples 0.5, 0.4 and 0.6 give (15+12+18)/3 = 15, so grass sits at y = 15 with dirt
            // below.
            surfaceValues[x] /= 3;

            for (int y = 0; y < mapData.GetLength(1); y++)
            {
                if (y == surfaceValues[x])
                {
                    mapData[x, y] = grassID;
                }
                else if (y < surfaceValues[x])
                {
                    mapData[x, y] = dirtID;
                }
            }

            //Environment spawn chance
            int enviromentChance = Random.Range(0, 101);
            // A roll of 0 to 100 gives flowers up to wildflowerChance and trees in the next
            // treeChance values; with 10 and 20, rolls 0-10 give flowers, 11-30 trees, and the
            // rest nothing.
            if (enviromentChance <= wildflowerChance)
            {
                enviromentData[x] = flowersID;
            }
            else if (enviromentChance <= wildflowerChance + treeChance)
            {
                enviromentData[x] = treeID;
            }
        }

        placeTiles(chunkX, chunkY);
    }

    void placeTiles(int offsetX, int offsetY)
    {
        for (int x = 0; x < mapData.GetLength(0); x++)
        {
            for (int y = 0; y < mapData.GetLength(1); y++)
            {
                if (mapData[x, y] == grassID)
                {
                    Instantiate(grass, new Vector2(offsetX + x, offsetY + y), Quaternion.identity);
                    // Plants go only on grass, 0.8 above the tile; end chunks have no grass, so
                    // enviromentData is never read for them.
                    if (enviromentData[x] == treeID)
                    {
                        Instantiate(tree, new Vector2(offsetX + x, offsetY + y + 0.8f), Quaternion.identity);
                    } else if(enviromentData[x] == flowersID)
                    {
                        Instantiate(flowers, new Vector2(offsetX + x, offsetY + y + 0.8f), Quaternion.identity);
                    }
                }
                else if (mapData[x, y] == dirtID)
                {
                    Instantiate(dirt, new Vector2(offsetX + x, offsetY + y), Quaternion.identity);
                }
            }
        }
    }

    float getPerlinSample(int xOrg, int yOrg, int x, int y, int width, int height, float scale)
    {
        // Origin plus x/width*scale: with scale 4 and width 50, x from 0 to 49 spans 0 to 3.92
        // past the origin, so larger scales give more bumps per chunk.
        float xCoord = xOrg + (float)x / (float)width * scale;
        float yCoord = yOrg + (float)y / (float)height * scale;
        float sample = Mathf.PerlinNoise(xCoord, yCoord);

        return sample;
    }

}

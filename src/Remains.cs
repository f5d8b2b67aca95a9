/*
 * Runs GPU particles in a compute shader and draws them as procedural points. The ParticleSystem
 * on this object serves as the emitter: during its first 1.5 s its positions go into posBuffer for
 * the kernel to spawn from. The material reads particleBuffer in OnRenderObject. Absorber, wall,
 * enemy and laser data arrive through public methods and fill fixed-size buffers, with enemies and
 * lasers uploaded every third frame. While absorbing, the kernel's count is read back every 50
 * frames and added to the player's energy, and each scene load resets the buffers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Remains : MonoBehaviour
{
    private ParticleSystem particleSystem;
    [SerializeField] private ComputeShader computeShader;
    private ComputeBuffer particleBuffer;
    private ComputeBuffer absorbersBuffer;
    private ComputeBuffer playerBuffer;
    private ComputeBuffer enemyBuffer;
    private EnemyData[] enemyData;
    private ComputeBuffer posBuffer;
    private PosData[] posData;
    private ComputeBuffer wallBuffer;
    private ComputeBuffer laserBuffer;

    /// <summary>
    /// Set by UpdateLaserData, so the laser array is uploaded only on the next physics frame after
    /// a change.
    /// </summary>
    private bool laserDataChanged = false;

    private int kernelID;
    /// <summary>
    /// Particles handled per thread group. Awake divides maxParticles by it to get the dispatch
    /// count.
    /// </summary>
    private const int nbThreadsPerGroup = 768;
    private int nbShaderInstances;

    /// <summary>
    /// Capacity of particleBuffer, and also the instance count drawn in OnRenderObject.
    /// </summary>
    [SerializeField] private int maxParticles;
    [SerializeField] private Material material;
    private Player player;
    private bool soundAbsorbPlayed;

    private bool isAbsorbing = false;
    public bool Absorbing
    {
        get { return isAbsorbing; }
        private set
        {
            // The shader flag is written only on a change, not every frame.
            if (value != isAbsorbing)
            {
                computeShader.SetBool("isAbsorbing", value);
            }
            isAbsorbing = value;
        }
    }

    [SerializeField] [Range(0, 2)] private float illuminationRate = 0.5f;

    private List<WallData> wallData = new List<WallData>();
    private List<LaserData> laserData = new List<LaserData>();

    /// <summary>
    /// Parallel lists with one entry per absorber, in the order AddAbsorber received them.
    /// </summary>
    private List<Vector3> absorberPos = new List<Vector3>();
    private List<float> absorbRadius = new List<float>();
    private List<float> attractRadius = new List<float>();
    private List<float> attractPower = new List<float>();

    private int particleToUpdate = 0;
    /// <summary>
    /// Read cursor into the CPU particle array. Any value at or past the live particle count wraps
    /// to 0, so the post-increment in Update cycles through the particles.
    /// </summary>
    private int IndexParticle
    {
        get { return particleToUpdate; }
        set
        {
            if (value >= particleSystem.particleCount)
            {
                particleToUpdate = 0;
                return;
            }
            particleToUpdate = value;
        }
    }
    private ParticleSystem.Particle[] particles;
    private int nbParticles = 0;
    private int frameCount = 0;

    private float[] Vector3ToFloatTab(Vector3 value)
    {
        return new float[] { value.x, value.y, value.z };
    }

    // Appelé au changement de niveau
    private void ReinitializeBufferData()
    {
        // GetData fills the array first, then every particle is moved to -1000 on each axis with
        // no velocity, a green colour and moving set to 0.
        Particle[] particleInit = new Particle[particleBuffer.count];
        particleBuffer.GetData(particleInit);

        for (int i = 0; i < particleInit.Length; i++)
        {
            particleInit[i].position = new Vector3( -1000, -1000, -1000 );
            particleInit[i].velocity = new Vector3(0, 0, 0);
            particleInit[i].color = new Vector4(0, 1, 0, 1);
            particleInit[i].moving = 0;
        }
        particleBuffer.SetData(particleInit);
        
        // Reinitializing lists
        absorberPos.Clear();
        // laserData is not cleared, because it keeps one fixed slot per laser id.
        absorbRadius.Clear();
        attractPower.Clear();
        attractRadius.Clear();
        wallData.Clear();

        Absorbing = false;
        IndexParticle = 0;
        nbParticles = 0;

        // Reinitializing player data
        PlayerData[] playerInit = new PlayerData[1];
        // The player slot starts with the Ability's absorb radii and power and a zero absorbed
        // count.
        Ability playerAbility = GetComponent<Ability>();
        playerInit[0].absorbRadius = playerAbility.absorb.absorbRadius;
        playerInit[0].attractRadius = playerAbility.absorb.attractRadius;
        playerInit[0].attractPower = playerAbility.absorb.attractPower;
        playerInit[0].absorbedAmount = 0;
        playerBuffer.SetData(playerInit);
    }

    public void AddAbsorber(Component absorber)
    {
        // The passed component must carry a CorruptedDataBlock.
        CorruptedDataBlock cdb = absorber.GetComponent<CorruptedDataBlock>();

        absorberPos.Add(absorber.transform.position);
        absorbRadius.Add(cdb.absorbParameters.absorbRadius);
        attractRadius.Add(cdb.absorbParameters.attractRadius);
        attractPower.Add(cdb.absorbParameters.attractPower);

        // The whole array is rebuilt on each call and sized by CorruptedDataBlock.count. That
        // count must not exceed the absorbers added so far, nor the 50 slots of the buffer.
        AbsorbersData[] absorbersData = new AbsorbersData[CorruptedDataBlock.count];
        for (int i = 0; i < absorbersData.Length; i++)
        {
            absorbersData[i].position = absorberPos[i];
            absorbersData[i].absorbRadius = absorbRadius[i];
            absorbersData[i].attractRadius = attractRadius[i];
            absorbersData[i].attractPower = attractPower[i];
        }

        absorbersBuffer.SetData(absorbersData);
        computeShader.SetInt("nbAbsorbers", CorruptedDataBlock.count);
    }

    private void SendAbsorbedAmountToPlayer()
    {
        PlayerData[] playerInit = new PlayerData[1];
        playerBuffer.GetData(playerInit);
        // The kernel's integer count is scaled by AbsorbAmount, and any positive result under 1 is
        // raised to 1: 3 absorbed at 0.2 gives 0.6 and adds 1 energy. The Energy setter clamps the
        // sum, and the counter is then zeroed on the GPU.
        float absorbAmount = playerInit[0].absorbedAmount * GameManager.Instance.Player.AbsorbAmount;
        
        if (absorbAmount > 0 && absorbAmount < 1)
        {
            absorbAmount = 1;
        }

        GameManager.Instance.Player.Energy += absorbAmount;
        playerInit[0].absorbedAmount = 0;
        playerBuffer.SetData(playerInit);
    }

    public void AddEnemyToComputeShader(int id, Vector3 pos, Vector3 direction, float lifeAreaRadius, float viewAngle, bool drawLifeArea, bool drawFov, float colorMultiplier)
    {
        // Ids at or past the 25 enemy slots are ignored. Data is kept on the CPU and uploaded on
        // the next physics frame in Update.
        if (id >= enemyData.Length)
        {
            return;
        }

        EnemyData enemyDataBuffer;

        enemyDataBuffer = new EnemyData();
        enemyDataBuffer.position = pos;
        enemyDataBuffer.lifeAreaRadius = lifeAreaRadius;
        enemyDataBuffer.direction = direction;
        enemyDataBuffer.viewAngle = viewAngle;
        enemyDataBuffer.drawLifeArea = drawLifeArea ? 1 : 0;
        enemyDataBuffer.drawFov = drawFov ? 1 : 0;
        enemyDataBuffer.colorMultiplier = colorMultiplier;
        enemyData[id] = enemyDataBuffer;
    }

    public void AddWall(Vector3 extMin, Vector3 extMax, bool isWindow)
    {
        WallData wall;
        wall.extMin = extMin;
        wall.extMax = extMax;
        wall.isWindow = isWindow ? 1 : 0;
        // Walls accumulate until the next scene load, and the full list is re-uploaded on each
        // add, up to the buffer's 250 slots. The count the shader uses comes from GameManager, not
        // from the list.
        wallData.Add(wall);
        wallBuffer.SetData(wallData.ToArray());
        computeShader.SetInt("wallCount", GameManager.Instance.wallCount);
    }

    public void UpdateLaserData(int id, Vector3 extMin, Vector3 extMax, bool draw)
    {
        // Only the 20 preallocated slots are accepted.
        if(id >= laserData.Count)
        {
            return;
        }

        LaserData laser;
        laser.extMin = extMin;
        laser.extMax = extMax;
        laser.draw = draw ? 1 : 0;
        laserData[id] = laser;
        computeShader.SetInt("laserCount", GameManager.Instance.laserCount);
        laserDataChanged = true;
    }

    void Awake()
    {
        particleSystem = GetComponent<ParticleSystem>();
        particles = new ParticleSystem.Particle[particleSystem.main.maxParticles];

        /* Buffers memory (WARNING: the memory used has to be computed) */
        particleBuffer = new ComputeBuffer(maxParticles, 44);
        // Strides are the byte sizes of the structs below. Particle is 12+12+16+4 = 44, WallData
        // and LaserData are 12+12+4 = 28, AbsorbersData is 24, PlayerData is 16 and EnemyData is
        // 44. Changing a struct means changing its stride here.
        posBuffer = new ComputeBuffer(360, 12);
        wallBuffer = new ComputeBuffer(250, 28);
        absorbersBuffer = new ComputeBuffer(50, 24);
        playerBuffer = new ComputeBuffer(1, 16);
        enemyBuffer = new ComputeBuffer(25, 44);
        laserBuffer = new ComputeBuffer(20, 28);

        // Filling the enemy array with empty data
        enemyData = new EnemyData[enemyBuffer.count];
        // The CPU arrays are sized from the buffer counts, so later uploads fill each buffer
        // exactly.
        for (int i = 0; i < enemyBuffer.count; i++)
        {
            enemyData[i] = new EnemyData();
        }

        for(int i = 0; i < laserBuffer.count; i++)
        {
            laserData.Add(new LaserData());
        }

        posData = new PosData[posBuffer.count];
        for (int i = 0; i < posData.Length; i++)
        {
            posData[i] = new PosData();
        }

        // Has to run after the buffers exist, since it reads and writes particleBuffer and
        // playerBuffer.
        ReinitializeBufferData();

        // maxParticles 10000 gives ceil(13.02) = 14 groups.
        nbShaderInstances = Mathf.CeilToInt(maxParticles / (float)nbThreadsPerGroup);

        /* Sending buffers to Compute Shader */
        kernelID = computeShader.FindKernel("CSMain");
        computeShader.SetBuffer(kernelID, "particleBuffer", particleBuffer);
        computeShader.SetBuffer(kernelID, "absorbersData", absorbersBuffer);
        computeShader.SetBuffer(kernelID, "playerBuffer", playerBuffer);
        computeShader.SetBuffer(kernelID, "enemyBuffer", enemyBuffer);
        computeShader.SetBuffer(kernelID, "posBuffer", posBuffer);
        computeShader.SetBuffer(kernelID, "wallBuffer", wallBuffer);
        computeShader.SetBuffer(kernelID, "laserBuffer", laserBuffer);
        // Sent only once here, so later inspector changes are not picked up.
        computeShader.SetFloat("illuminationRate", illuminationRate);

        // The draw material reads the same GPU buffer the kernel writes, so rendering needs no
        // copy back to the CPU.
        material.SetBuffer("particleBuffer", particleBuffer);

        // Removed in OnDestroy, so it does not run after this object is destroyed.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        ReinitializeBufferData();
    }

    /// <summary>
    /// The layouts of these structs must match the kernel's buffers byte for byte, as the strides
    /// in Awake assume.
    /// </summary>
    private struct PlayerData
    {
        public float absorbRadius;
        public float attractRadius;
        public float attractPower;
        /// <summary>
        /// Filled by the kernel with the amount absorbed since the last read-back.
        /// </summary>
        public int absorbedAmount;
    }

    private struct PosData
    {
        public Vector3 position;
    }

    private struct Particle
    {
        public Vector3 position;
        public Vector3 velocity;
        public Vector4 color;
        /// <summary>
        /// An int rather than a bool keeps this a 4-byte field, matching the 44-byte stride.
        /// </summary>
        public int moving;
    }

    private struct AbsorbersData
    {
        public Vector3 position;
        public float absorbRadius;
        public float attractRadius;
        public float attractPower;
    }

    private struct EnemyData
    {
        public Vector3 position;
        public Vector3 direction;
        public float lifeAreaRadius;
        public float viewAngle;
        public int drawLifeArea;
        public int drawFov;
        public float colorMultiplier;
    }

    private struct LaserData
    {
        public Vector3 extMin;
        public Vector3 extMax;
        public int draw;
    }

    private struct WallData
    {
        public Vector3 extMin;
        public Vector3 extMax;
        public int isWindow;
    }

    // Update is called once per frame
    void Update()
    {
        // Outside gameplay there is no absorbing, spawning or dispatch.
        if(GameManager.Instance.State != GameManager.GameState.Gameplay)
        {
            return;
        }

        // Wraps before overflow. The 3-frame and 50-frame cadences below depend on it.
        if (++frameCount == int.MaxValue)
        {
            frameCount = 0;
        }

        // Absorbing needs the sonar button released and the Absorb axis pressed. The looping clip
        // starts once per press.
        if (GameManager.Instance.Player.ButtonReleased && Input.GetAxis("Absorb") > 0)
        {
            Absorbing = true;

            if(!soundAbsorbPlayed)
            {
                AudioService.Instance.PlayClip("absorb", true);
                soundAbsorbPlayed = true;
            }
        }
        else
        {
            Absorbing = false;
            soundAbsorbPlayed = false;
            AudioService.Instance.StopClip("absorb");
        }

        // New particles are only spawned during the emitter's first 1.5 s.
        if (particleSystem.time < 1.5f && particleSystem.particleCount > 0)
        {
            particleSystem.GetParticles(particles);
            ParticleSystem.ShapeModule shape = particleSystem.shape;

            if (IndexParticle >= particleSystem.particleCount)
            {
                IndexParticle = 0;
            }

            // The shape arc is used as a per-frame count, capped at the 360 slots of posBuffer. An
            // arc of 360 copies 360 particle positions.
            for (int i = 0; i < Mathf.Min(shape.arc, posData.Length); i++)
            {
                posData[i].position = particles[IndexParticle++].position;
            }

            posBuffer.SetData(posData);
            
            // The kernel spawns into the region starting at nbParticles. With an arc of 360 and
            // maxParticles 10000, offsets go 0, 360, up to 9720, then 10080 wraps to 0.
            computeShader.SetInt("particleToUpdate", nbParticles);
            computeShader.SetInt("nbParticlesToUpdate", Mathf.CeilToInt(shape.arc));
            computeShader.SetBool("isPlaying", true);

            nbParticles += Mathf.CeilToInt(shape.arc);
            if (nbParticles >= maxParticles)
            {
                nbParticles = 0;
            }
        }
        else
        {
            computeShader.SetBool("isPlaying", false);
        }

        if (Absorbing)
        {
            Camera.main.GetComponent<CameraBehaviour>().Shake();
            // The player position is only sent while absorbing.
            computeShader.SetFloats("playerPos", Vector3ToFloatTab(GameManager.Instance.Player.transform.position));

            // Player gets energy
            if (frameCount % 50 == 0)
            {
                SendAbsorbedAmountToPlayer();
            }
        }

        /* Send delta Time to the compute shader, then calls it */
        computeShader.SetFloat("deltaTime", Time.deltaTime);
        // Physics and the enemy and laser uploads happen every third frame, but the kernel still
        // runs every frame.
        if (frameCount % 3 == 0) {
            computeShader.SetBool("updatePhysics", true);
            if(laserDataChanged)
            {
                laserBuffer.SetData(laserData.ToArray());
            }
            laserDataChanged = false;
            enemyBuffer.SetData(enemyData);
            computeShader.SetInt("nbEnemies", GameManager.Instance.enemyCount);
        } else {
            computeShader.SetBool("updatePhysics", false);
        }
        computeShader.Dispatch(kernelID, nbShaderInstances, 1, 1);
    }

    private void LateUpdate()
    {
    }

    private void OnRenderObject()
    {
        material.SetPass(0);
        // One point vertex per instance, with maxParticles instances. The material's shader reads
        // particleBuffer to place each one.
        Graphics.DrawProcedural(MeshTopology.Points, 1, maxParticles);
    }

    private void OnDestroy()
    {
        // Unsubscribes, then releases each GPU buffer. The null checks cover a destroy that
        // happens before Awake created them.
        SceneManager.sceneLoaded -= OnSceneLoaded;

        if (particleBuffer != null)
        {
            particleBuffer.Release();
        }

        if (absorbersBuffer != null)
        {
            absorbersBuffer.Release();
        }

        if (playerBuffer != null)
        {
            playerBuffer.Release();
        }

        if (enemyBuffer != null)
        {
            enemyBuffer.Release();
        }

        if (posBuffer != null)
        {
            posBuffer.Release();
        }

        if (wallBuffer != null)
        {
            wallBuffer.Release();
        }

        if (laserBuffer != null)
        {
            laserBuffer.Release();
        }
    }
}

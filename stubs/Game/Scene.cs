// Stand-in for the game's camera, environment, settings menu and water (the game's assembly,
// publicized), with plain rules: the camera sits 2 above the player and its zoom distance behind it,
// kept m_minWaterDistance above the water at the player; the environment's fog is put into the
// render settings when the world wakes and when the forced environment changes; the water's surface
// is flat at its volume's height.
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    public Camera m_camera;
    public float m_distance = 6f;
    public float m_maxDistance = 6f;
    public float m_minWaterDistance = 0.3f;

    public void Awake()
    {
        instance = this;
        m_camera = GetComponent<Camera>();
    }

    public void UpdateCamera(float dt)
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        Vector3 back = new Vector3(player.m_lookDir.x, 0f, player.m_lookDir.z).normalized * Mathf.Min(m_distance, m_maxDistance);
        Vector3 position = player.transform.position + Vector3.up * 2f - back;
        position.y = Mathf.Max(position.y, player.m_waterLevel + m_minWaterDistance);
        transform.position = position;
    }
}

public class CameraEffects : MonoBehaviour
{
    public static CameraEffects m_instance;

    public PostProcessingBehaviour m_postProcessing;

    public void Awake()
    {
        m_instance = this;
        m_postProcessing = GetComponent<PostProcessingBehaviour>();
    }
}

public class EnvSetup
{
    public string m_name = "";
    public Color m_fogColorDay;
    public Color m_fogColorNight;
    public float m_fogDensityDay;
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;

    public EnvSetup m_currentEnv;
    private string m_forceEnv = "";

    public void Awake()
    {
        instance = this;
        UpdateFog();
    }

    public EnvSetup GetCurrentEnvironment() => m_currentEnv;

    /// <summary>The world has one day, and no night.</summary>
    public bool IsNight() => false;

    public void SetForceEnvironment(string env)
    {
        if (m_forceEnv == env) return;
        m_forceEnv = env;
        UpdateFog();
    }

    private void UpdateFog()
    {
        RenderSettings.fogColor = m_currentEnv.m_fogColorDay;
        RenderSettings.fogDensity = m_currentEnv.m_fogDensityDay;
    }
}

public class Settings : MonoBehaviour
{
    public static Settings m_instance;

    public Toggle m_dofToggle;

    public void Awake() => m_instance = this;
    public void OnDestroy() => m_instance = null;

    public void Update()
    {
    }
}

public class WaterVolume : MonoBehaviour
{
    public MeshRenderer m_waterSurface;
    public float m_forceDepth = -1f;
    public bool m_useGlobalWind = true;
    public float[] m_normalizedDepth = new float[4];

    /// <summary>Updates the surface's look: nothing is drawn here.</summary>
    public void Update2()
    {
    }

    public float GetWaterSurface(Vector3 point, float waveFactor = 1f) => transform.position.y;
}

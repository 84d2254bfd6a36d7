// Stand-in for the Unity engine (UnityEngine.dll): built-in components. Nothing is drawn or played;
// an AudioSource's time advances with the player's clock times its pitch while it plays (Unity's audio
// does not follow Time.timeScale; the code sets the pitch), a particle burst lasts one second of game time.
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public AudioVelocityUpdateMode velocityUpdateMode;
		bool m_Playing;
		float m_StartTime, m_StartOffset;

		public float time
		{
			get
			{
				if (!m_Playing) return m_StartOffset;
				float t = m_StartOffset + (Time.realtimeSinceStartup - m_StartTime) * pitch;
				return loop && clip != null && clip.length > 0f ? t % clip.length : t;
			}
			set
			{
				m_StartOffset = value;
				m_StartTime = Time.realtimeSinceStartup;
			}
		}

		public bool isPlaying { get { return m_Playing && clip != null && (loop || time < clip.length); } }

		public void Play()
		{
			if (!m_Playing) m_StartTime = Time.realtimeSinceStartup;
			m_Playing = true;
		}

		/// <summary>Nothing is played.</summary>
		public void PlayOneShot(AudioClip clip) { }

		public void Stop()
		{
			m_Playing = false;
			m_StartOffset = 0f;
		}

		public void Pause()
		{
			m_StartOffset = time;
			m_Playing = false;
		}
	}

	public enum AudioVelocityUpdateMode { Auto, Fixed, Dynamic }

	public class ParticleSystem : Component
	{
		float m_StopTime = -1f;

		public bool isStopped { get { return Time.time >= m_StopTime; } }
		public void Play() { m_StopTime = Time.time + 1f; }
		public void Stop() { m_StopTime = -1f; }
		public void Clear() { }
	}

	public class TrailRenderer : Component
	{
		public float startWidth;
		public float time;
	}

	public class Camera : Behaviour
	{
		public Color backgroundColor;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public float depth;
		public RenderTexture targetTexture;

		/// <summary>Draws nothing: the target texture keeps its blank pixels.</summary>
		public void Render() { }

		/// <summary>A ray into the screen from a point in pixels (world units are pixels here).</summary>
		public Ray ScreenPointToRay(Vector3 position) { return new Ray(new Vector3(position.x, position.y, -1f), Vector3.forward); }
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}
}

/*
 * Several Unity behaviours and a save helper for one game. BuildFloor lays a grid of one randomly
 * chosen floor prefab when it starts. DestroyEnemy removes enemies that enter its trigger and
 * updates static state on selectEnemy. GodMode writes a static offset on selectEnemy on every
 * physics step. GameManager keeps one instance alive across scene loads. SaveManager writes any
 * object to XML under the persistent data path and reads a SaveGameInfo back from it.
 */
using System;
using UnityScript;
using UnityScript.Lang;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class AnimateEnemy : MonoBehaviour
{
	/// <summary>
	/// The Animator must be on the same GameObject; if it is missing, GetComponent returns null and
	/// the call throws.
	/// </summary>
	public virtual void animateEnemy(bool doWalk)
	{
		((Animator) GetComponent(typeof(Animator))).SetBool("isWalking", doWalk);
	}
    
	public virtual void Main()
	{
	}
}

[Serializable]
public class BuildFloor : MonoBehaviour
{
    public Transform[] floorType;

    public float floorWidth;

    public Vector2 topLeftCorner;

    public int selectedTile;

    public virtual void Start()
    {
		    // The integer Range excludes its upper bound, so the index runs from 0 to Length-1;
		    // floorType must not be empty.
		    selectedTile = UnityEngine.Random.Range(0,floorType.Length);
		    // The rendered width is used as the step on both axes, so each tile is laid out as a
		    // square.
		    floorWidth = floorType[selectedTile].renderer.bounds.size.x;
		    topLeftCorner = (Vector2) transform.position;

		  // The first tile's centre sits half a tile right of and below the corner, so the tile
		  // edges line up with the corner.
		  Vector2 currentTile = new Vector2(topLeftCorner.x + floorWidth/2, topLeftCorner.y - floorWidth/2);
		  // The grid covers at least 4.5 by 31.5 units; a width of 2 gives ceil(2.25)=3 rows and
		  // ceil(15.75)=16 columns.
		  int rows = Mathf.CeilToInt(4.5f / floorWidth);
		  int columns = Mathf.CeilToInt(31.5f / floorWidth);

		  for(int row = 0; row < rows; row++)
		  {
		  	for(int column = 0; column < columns; column++)
		  	{
		  		// Columns step right from the first tile and rows step down from it.
		  		UnityEngine.Object.Instantiate(floorType[selectedTile], new Vector2(currentTile.x + floorWidth*column, currentTile.y - floorWidth*row), Quaternion.identity);
		  	}
		  }
    }
    
	public virtual void Main()
	{
	}
}

[Serializable]
public class DestroyEnemy : MonoBehaviour
{
	public virtual void OnTriggerEnter2D(Collider2D other)
	{
		UnityEngine.Debug.Log("Entered collision");
		// Objects with any other tag are only logged.
		if(other.gameObject.tag=="enemy")
		{
			UnityEngine.Object.Destroy(other.gameObject);
			// These are static fields, so the counters are shared by every selectEnemy.
			selectEnemy.isDead = false;
			selectEnemy.howManyEnemies-=1;
			selectEnemy.stillDying = false;
			// Only y and then x are restored from playerOriginalPos, so the player's z is kept; a
			// GameObject named "Enemies" with a selectEnemy component must exist.
			Vector3 vector = ((selectEnemy) UnityEngine.GameObject.Find("Enemies").GetComponent(typeof(selectEnemy))).player.transform.position;
			vector.y = selectEnemy.playerOriginalPos.y;
			((selectEnemy) UnityEngine.GameObject.Find("Enemies").GetComponent(typeof(selectEnemy))).player.transform.position = vector;
			Vector3 vector2 = ((selectEnemy) UnityEngine.GameObject.Find("Enemies").GetComponent(typeof(selectEnemy))).player.transform.position;
			vector2.x = selectEnemy.playerOriginalPos.x;
			((selectEnemy) UnityEngine.GameObject.Find("Enemies").GetComponent(typeof(selectEnemy))).player.transform.position = vector2;
			((selectEnemy) UnityEngine.GameObject.Find("Enemies").GetComponent(typeof(selectEnemy))).moveLineForward();
		}
	}
    
	public virtual void Main()
	{
	}
}

[Serializable]
public class GameManager : MonoBehaviour
{
    public float savedTime;

    public int savedActions;

    public int savedToilets;

    [NonSerialized]
    public static GameManager GM;
    
	public virtual void Awake()
	{
		// The first instance survives scene loads and becomes GM; any later copy destroys its own
		// GameObject, so GM stays a single object.
		if (GM==null)
		{
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
			GM = this;
		}
		else
		{
			if (GM!=this)
			{
				UnityEngine.Object.Destroy(gameObject);
			}
			
		}
	}
    
	public virtual void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Application.Quit();
		}
		
	}
    
	public virtual void Main()
	{
	}
}

[Serializable]
public class GodMode : MonoBehaviour
{
    public bool godMode;
    
	public virtual void Start()
	{
		
	}
    
	public virtual void FixedUpdate()
	{
		// The offset is rewritten on every physics step, so toggling godMode takes effect at the
		// next FixedUpdate: 100 when on, 0 when off.
		if (godMode)
		{
			selectEnemy.godModeOffset = 100;
		}
		else
		{
			selectEnemy.godModeOffset = 0;
		}
		
	}
    
	public virtual void Main()
	{
	}
}

[Serializable]
public class MainMenu : MonoBehaviour
{
    public bool x;
    
	public virtual void Start()
	{
		
	}
    
	public virtual void openWebsite()
	{
		Application.OpenURL("http://studio.example");
	}
    
	public virtual void startGame()
	{
		Application.LoadLevel(1);
	}
    
	public virtual void changeFontSize()
	{
		// Each call flips x and switches the font size between 60 and 65, which makes the button
		// text pulse.
		if (x)
		{
			((Text) UnityEngine.GameObject.Find("ButtonText").GetComponent(typeof(Text))).fontSize = 60;
			x = false;
		}
		else
		{
			((Text) UnityEngine.GameObject.Find("ButtonText").GetComponent(typeof(Text))).fontSize = 65;
			x = true;
		}
	}
    
	public virtual void Main()
	{
		// The first call comes after 3 seconds, then one every 0.5 seconds.
		InvokeRepeating("changeFontSize", 3f, 0.5f);
	}
}

[Serializable]
public class c : MonoBehaviour
{
	public virtual void NextLevel()
	{
		// Reloads the scene that is loaded now, using its build index.
		Application.LoadLevel(Application.loadedLevel);
	}
    
	public virtual void Main()
	{
	}
}

[Serializable]
public class SaveManager : MonoBehaviour
{
    [NonSerialized]
    public static SaveManager SM;

    /// <summary>
    /// FileMode.Create replaces any existing file; the XML follows the runtime type of obj, and any
    /// failure, including a null obj, is logged and not rethrown.
    /// </summary>
    public static void SaveGame(string filename, object obj)
    {
		try
		{
			UnityEngine.Debug.Log("Writing Stream to Disk.");
			using System.IO.Stream stream = System.IO.File.Open(Application.persistentDataPath + "/" + filename, System.IO.FileMode.Create);
			System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(obj.GetType());
			serializer.Serialize(stream, obj);
			stream.Close();
			UnityEngine.Debug.LogWarning("SaveGame(): SUCCESS! -- " + Application.persistentDataPath + "/" + filename);
		}
		catch (System.Exception exception)
		{
			UnityEngine.Debug.LogWarning("SaveGame(): Failed to serialize object to a file " + filename + " (Reason: " + exception + ")");
		}
		
    }

    public static object LoadGame(string filename)
    {
		UnityEngine.Debug.Log("Reading Stream from Disk.");
		object result;
		// A missing file yields null without a warning, the same result as a failed read.
		if (!System.IO.File.Exists(Application.persistentDataPath + "/" + filename))
		{
			UnityEngine.Debug.Log("File doesn't exist yet, not attempting to read.");
			result = null;
		}
		else
		{
			try
			{
				using System.IO.Stream stream = System.IO.File.Open(Application.persistentDataPath + "/" + filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
				// Files that contain a DTD are rejected, and a null resolver means no external
				// resources are fetched.
				settings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				using System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream, settings);
				// The type read back is always SaveGameInfo, whatever type was saved; with `as`, a
				// different type gives null, so callers cast the result and check for null.
				System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(SaveGameInfo));
				result = serializer.Deserialize(reader) as SaveGameInfo;
				reader.Close();
				stream.Close();
			}
			catch (System.Exception exception)
			{
				UnityEngine.Debug.LogWarning("LoadGame(): Failed to deserialize a file " + filename + " (Reason: " + exception + ")");
				result = null;
			}
		}
		return result;
    }
    
	public virtual void Main()
	{
	}
}

[Serializable]
public class energySystem : MonoBehaviour
{
    public float totalEnemyEnergy;

    public float currentEnemyEnergy;

    public float difficulty;

    public float originalPositionX;

    public float[] damageFromActions;

    private Quaternion energyBarRotation;
    
	public virtual void Start()
	{
		// Energy starts full when the object starts.
		currentEnemyEnergy = totalEnemyEnergy;
	}
    
	public virtual void Main()
	{
	}
}

[Serializable]
public class rageSystem : MonoBehaviour
{
    public float fullPlayerRage;

    public float currentPlayerRage;

    private Quaternion rageBarRotation;
    
	public virtual void Main()
	{
	}
}

[Serializable]
public class SaveGameInfo
{
    public float savedTime;

    public int savedActions;

    public int savedToilets;
}

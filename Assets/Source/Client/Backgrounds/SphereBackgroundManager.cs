/*
 * Replaces the texture on three sphere materials with a JPEG kept at
 * persistentDataPath/spherebackground.jpg. GetSphereBackgroundFromWeb downloads that file from an
 * account-specific URL and then starts loadSphereBackground. loadSphereBackground reads the file
 * into a Texture2D, raises downloadChanged and calls ChangeBackground, which puts the texture on
 * every material and on the panorama placeholder. InitializeOnAwake has to run first, because
 * ChangeBackground works on the cached material fields.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Resources;
using System.Security.Policy;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using PrivaNia.Downloads;

public class SphereBackgroundManager : Manager<SphereBackgroundManager> {

	public MeshRenderer ObjectBrowserSkySphere;
	public MeshRenderer PanoRendererLeftEye;
	public MeshRenderer PanoRendererRightEye;

	private Material OBMaterial;
	private Material LEMaterial;
	private Material REMaterial;

	private Texture2D downloadedTexture;
	private bool downloadChanged;
	private bool firsttime = true;

	/// <summary>
	/// Reading .material gives each renderer its own material instance, so the texture swaps below
	/// leave the shared material asset unchanged.
	/// </summary>
	public override void InitializeOnAwake() {
		this.OBMaterial = this.ObjectBrowserSkySphere.material;
		this.LEMaterial = this.PanoRendererLeftEye.material;
		this.REMaterial = this.PanoRendererRightEye.material;
	}

	/// <summary>
	/// Acts only once after a load has set downloadChanged. The flag is cleared even when no
	/// texture arrived, so a repeat call does nothing until the next load.
	/// </summary>
	public void ChangeBackground() {
		if(!this.downloadChanged) {
			return;
		}
		this.downloadChanged = false;
		if(this.downloadedTexture == null) {
			return;
		}

		//Als het de eerste keer is, dan moet er unloadasset worden aangeroepen. Anders neemt deze app over vorige geheugen proppen op.
		if(this.firsttime) {
			this.firsttime = false;
			Resources.UnloadAsset(this.OBMaterial.mainTexture);
			Resources.UnloadAsset(this.LEMaterial.mainTexture);
			Resources.UnloadAsset(this.REMaterial.mainTexture);
		} else {
			// From the second swap on, the textures being replaced are the previously loaded one,
			// which was created at runtime, so they are destroyed instead of unloaded.
			Destroy(this.OBMaterial.mainTexture);
			Destroy(this.LEMaterial.mainTexture);
			Destroy(this.REMaterial.mainTexture);
		}
		this.OBMaterial.mainTexture = this.downloadedTexture;
		this.LEMaterial.mainTexture = this.downloadedTexture;
		this.REMaterial.mainTexture = this.downloadedTexture;

		//Ook voor de placeholder erachter zetten.
		Manager<PanoramaManager>.Instance.ChangePlaceHolderTexture(this.downloadedTexture);
	}

	public IEnumerator loadSphereBackground() {
		string localURL = Application.persistentDataPath + "/spherebackground.jpg";
		if(!File.Exists(localURL)) {
			yield break;
		}

		// The local path is turned into a file URL so WWW can read it. On an error the coroutine
		// ends silently and the old background stays.
		using(WWW wwwBackground = new WWW("file:///" + localURL)) {
			yield return wwwBackground;

			//Check of er een error is.
			if(!string.IsNullOrEmpty(wwwBackground.error)) {
				yield break;
			}

			this.downloadedTexture = wwwBackground.texture;

			if(this.downloadedTexture == null) {
				Debug.LogError("spherebackground Texture is null\n" + localURL);
				yield break;
			}

			this.downloadedTexture.name = Path.GetFileName(localURL);
			this.downloadChanged = true;
			this.ChangeBackground();
		}
	}

	public IEnumerator GetSphereBackgroundFromWeb() {
		string webURL = Manager<Settings>.Instance.BaseURL + Manager<Settings>.Instance.AccountGUID + "/spherebackground.jpg";
		string localURL = Application.persistentDataPath + "/spherebackground.jpg";

		if(Debug.isDebugBuild) {
			Debug.Log(string.Format("Getting sphereBackground from web:\n{0}", webURL));
		}

		// The error callback stores any download failure message here, and the loop below polls
		// IsDone once per frame.
		string error = null;
		var dld = Downloader.New(
			null, s => error = s,
			new DownloaderArgs(
				localURL, webURL, Path.Combine(Application.temporaryCachePath, "sphere"), Mode.ToDisk
			)
		);
		while (!dld.IsDone) {
			yield return null;
		}

		if(!string.IsNullOrEmpty(error)) {
			Debug.LogErrorFormat("Couldn't get the sphereBackground from web ({0})", error);
			yield break;
		}

		this.downloadChanged = true;
		this.StartCoroutine(Manager<SphereBackgroundManager>.Instance.loadSphereBackground());
	}
}

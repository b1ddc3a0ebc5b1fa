/*
 * Static helpers for an AR app: formatting dates, loading textures from disk, stripping clips from
 * Animation components, converting three.js Euler rotations to Unity angles, and building an
 * MD5-based key string. The rotation conversion chains three steps: negate angles, build a
 * three.js-order matrix, mirror it across the z axis, then read a quaternion back out of its
 * columns. ZipFile extracts an in-memory archive into a folder and skips any entry whose resolved
 * path would land outside that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using EasyAR;
using System.Security.Cryptography;
using System.Text;

public static class Utils
{
    public static string API_SERVER = "https://api.app-host.example/ar";
    public static string RES_SERVER = "http://cdn.app-host.example";
    /// <summary>
    /// Static initializers run in textual order, so PREFERENCE_FILENAME is built from
    /// PREFERENCE_DIR's starting value; reassigning PREFERENCE_DIR later does not update it.
    /// </summary>
    public static string PREFERENCE_DIR = Application.persistentDataPath + "/Preference";
    public static string PREFERENCE_FILENAME = PREFERENCE_DIR + "/Preference.data";
    public static string DATA_DIR = Application.persistentDataPath + "/Data";

    public static string getDate(string datetime)
    {
        try
        {
            // Parsing uses the current culture; any parse failure falls through to returning the
            // input unchanged.
            DateTime date = Convert.ToDateTime(datetime);
            return date.ToString("yyyy/MM/dd");
        }
        catch (Exception e)
        {
            return datetime;
        }
    }

    public static Texture2D LoadImage(string filePath)
    {
        Texture2D tex = null;
        // A missing file yields null, so callers must check before using the texture.
        if (!System.IO.File.Exists(filePath))
        {
            return tex;
        }

        var bytes = System.IO.File.ReadAllBytes(filePath);
        // The 2x2 size is only a placeholder, because LoadImage resizes the texture to match the
        // decoded image.
        tex = new Texture2D(2, 2);
        tex.LoadImage(bytes);

        return tex;
    }

    public static void DoManualAnimationCleanup(GameObject rootGO)
    {
        if (rootGO == null)
            return;

        // Passing true also collects Animation components on inactive children.
        Animation[] anims = rootGO.GetComponentsInChildren<Animation>(true);

        foreach (var anim in anims)
        {
            // Need to Stop() in the case were the object is disabled and 
            // was being played.
            anim.Stop();

            // Make sure we won't mess up the enumerator by making copy into new set
            HashSet<AnimationClip> uniqueAnim = new HashSet<AnimationClip>();
            // The set removes duplicate clips shared by several states, and RemoveClip runs only
            // after enumeration ends, so the animation's state collection is not changed mid-loop.
            foreach (AnimationState state in anim)
            {
                uniqueAnim.Add(state.clip);
            }

            foreach (var clip in uniqueAnim)
            {
                anim.RemoveClip(clip);
            }
        }
    }

	/// <summary>
	/// Input angles are in radians, since they feed Mathf.Cos/Sin, and the result is Unity degrees
	/// in the 0–360 range. For example, (0,0,0) gives the identity matrix and returns (0,0,0).
	/// </summary>
	public static Vector3 ConvertThreejsEulerToUnity(Vector3 eulerThreejs)
	{
		eulerThreejs.x *= -1;
		eulerThreejs.z *= -1;
		Matrix4x4 rotationMatrixThreejs = CreateRotationalMatrixThreejs (ref eulerThreejs);
		Matrix4x4 rotationMatrixUnity = rotationMatrixThreejs;
		// Negating these four terms equals S·M·S with S = diag(1,1,-1), a reflection of the z axis
		// that changes handedness between the two coordinate systems.
		rotationMatrixUnity.m02 *= -1;
		rotationMatrixUnity.m12 *= -1;
		rotationMatrixUnity.m20 *= -1;
		rotationMatrixUnity.m21 *= -1;
		Quaternion rotationQuaternionUnity = ExtractRotationFromMatrix (ref rotationMatrixUnity);
		Vector3 resultEulerUnity = rotationQuaternionUnity.eulerAngles;
		return resultEulerUnity;
	}
	
	private static Matrix4x4 CreateRotationalMatrixThreejs(ref Vector3 eulerThreejs)
	{
		float cosX = Mathf.Cos (eulerThreejs.x);
		float cosY = Mathf.Cos (eulerThreejs.y);
		float cosZ = Mathf.Cos (eulerThreejs.z);
		float sinX = Mathf.Sin (eulerThreejs.x);
		float sinY = Mathf.Sin (eulerThreejs.y);
		float sinZ = Mathf.Sin (eulerThreejs.z);
		
		// The translation terms stay zero and m33 is 1, so the matrix holds a pure rotation.
		return new Matrix4x4 {
			m00 = cosY * cosZ,
			m01 = -cosY * sinZ,
			m02 = sinY,
			m10 = cosX * sinZ + cosZ * sinX * sinY,
			m11 = cosX * cosZ - sinX * sinY * sinZ,
			m12 = -cosY * sinX,
			m20 = sinX * sinZ - cosX * cosZ * sinY,
			m21 = cosZ * sinX + cosX * sinY * sinZ,
			m22 = cosX * cosY,
			m33 = 1
		};	
	}
	
	public static Quaternion ExtractRotationFromMatrix(ref Matrix4x4 matrix)
	{
		// The third column is the rotated z axis and the second column the rotated y axis, which
		// is what LookRotation expects as forward and up.
		Vector3 forward;
		forward.x = matrix.m02;
		forward.y = matrix.m12;
		forward.z = matrix.m22;
		
		Vector3 upwards;
		upwards.x = matrix.m01;
		upwards.y = matrix.m11;
		upwards.z = matrix.m21;
		
		return Quaternion.LookRotation (forward, upwards);
	}


    public static string GetKey(string package, string guid) {
        // The GUID is normalized by removing hyphens and uppercasing, so "ab-cd" becomes "ABCD".
        // The result is a 32-character hash, then "@", then that normalized GUID.
        return CreateMD5(guid.Replace("-", string.Empty).ToUpper() + "YOUR_KEY_SALT" + package) + "@" + guid.Replace("-", string.Empty).ToUpper();
    }

    public static string CreateMD5(string input) {
        // Use input string to calculate MD5 hash
        using (MD5 md5 = MD5.Create()) {
            // ASCII encoding turns each non-ASCII character into '?', so such inputs hash the same
            // as their '?' forms.
            byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
            byte[] hashBytes = md5.ComputeHash(inputBytes);

            // Convert the byte array to hexadecimal string
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++) {
                // Each of the 16 hash bytes becomes two uppercase hex digits, giving 32
                // characters.
                sb.Append(hashBytes[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }

}

public class ZipFile
{
    public ZipFile() { }

    private static bool IsWithinFolder(string baseDir, string path) {
        string sep = System.IO.Path.DirectorySeparatorChar.ToString();
        string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
        // A trailing separator on both paths keeps "/data/foo" from matching "/data/foobar" and
        // lets the root itself count as inside. The comparison is ordinal, so it is
        // case-sensitive.
        if (!root.EndsWith(sep)) {
            root += sep;
        }
        string full = System.IO.Path.GetFullPath(path);
        if (!full.EndsWith(sep)) {
            full += sep;
        }
        return full.StartsWith(root, StringComparison.Ordinal);
    }

    public static void UnZip(string filePath, byte[] data) {
        using (ICSharpCode.SharpZipLib.Zip.ZipInputStream s = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(new System.IO.MemoryStream(data))) {
            ICSharpCode.SharpZipLib.Zip.ZipEntry theEntry;
            while ((theEntry = s.GetNextEntry()) != null) {
                string directoryName = System.IO.Path.GetDirectoryName(theEntry.Name);
                string fileName = System.IO.Path.GetFileName(theEntry.Name);

                // Entries whose directory resolves outside filePath are skipped entirely,
                // including their file part.
                if (directoryName.Length > 0) {
                    string directoryPath = System.IO.Path.Combine(filePath, directoryName);
                    if (!IsWithinFolder(filePath, directoryPath)) {
                        continue;
                    }
                    System.IO.Directory.CreateDirectory(directoryPath);
                }
                if (fileName != String.Empty) {
                    string filePathTemp = System.IO.Path.Combine(filePath, theEntry.Name);
                    if (!IsWithinFolder(filePath, filePathTemp)) {
                        continue;
                    }
                    // File.Create overwrites existing files. A root-level entry needs filePath to
                    // exist already, because only subdirectories are created here.
                    using (System.IO.FileStream streamWriter = System.IO.File.Create(filePathTemp)) {
                        int size = 2048;
                        byte[] BUFF_DEFAULT = new byte[size];
                        while (true) {
                            // Read returns 0 at the end of the current entry, which ends the copy
                            // loop.
                            size = s.Read(BUFF_DEFAULT, 0, BUFF_DEFAULT.Length);
                            if (size > 0) {
                                streamWriter.Write(BUFF_DEFAULT, 0, size);
                            } else {
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}

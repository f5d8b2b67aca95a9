/*
 * Gives tests reflective access to private state behind the player's Remains component, its
 * compute buffers and enemy data, and builds level pieces as a designer would place them. Guard
 * and Camera both start from Piece and hang a field-of-view child made by Eyes. Each accessor
 * resolves through GameManager.Instance on every call, so it follows whichever scene is loaded.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

/// <summary>What the tests share: the GPU buffers' view and level pieces placed as a designer would.</summary>
public static class Kit
{
    public static Player Player { get { return GameManager.Instance.Player; } }
    /// <summary>
    /// Read from the private computeShader field of Remains on the player's ability object.
    /// </summary>
    public static ComputeShader Shader { get { return Host.Get<ComputeShader>(Player.GetAbility.GetComponent<Remains>(), "computeShader"); } }
    public static Image Bar(int i) { return GameObject.FindGameObjectWithTag("SignatureBars").transform.GetChild(i).GetChild(0).GetComponent<Image>(); }

    /// <summary>Reads, or writes when value is given, one field of a compute buffer's element, as the GPU kernel would.</summary>
    public static object BufferField(string buffer, string structName, int index, string field, object value = null)
    {
        // Null when no non-public nested type has that name, and Array.CreateInstance then throws.
        Type type = typeof(Remains).GetNestedType(structName, System.Reflection.BindingFlags.NonPublic);
        ComputeBuffer b = Shader.GetBuffer(0, buffer);
        // The whole buffer is read back for one element, so the struct's layout must match the GPU
        // data.
        Array data = Array.CreateInstance(type, b.count);
        b.GetData(data);
        // Elements are structs, so element is a boxed copy: SetValue changes the box, which must
        // be stored back into the array before the upload or the write is lost.
        object element = data.GetValue(index);
        // Null means read only, so no field can be written to null through this method.
        if (value != null)
        {
            type.GetField(field).SetValue(element, value);
            data.SetValue(element, index);
            b.SetData(data);
        }
        return type.GetField(field).GetValue(element);
    }

    public static GameObject Piece(string name, Vector3 position, string tag = "Untagged", string layer = "Default")
    {
        GameObject go = new GameObject(name) { tag = tag, layer = LayerMask.NameToLayer(layer) };
        go.transform.position = position;
        return go;
    }

    public static T Trigger<T>(GameObject go, Vector3 size) where T : Collider
    {
        T c = go.AddComponent<T>();
        c.isTrigger = true;
        // Only a BoxCollider takes size; sphere and capsule triggers keep their default shape.
        if (c is BoxCollider box) box.size = size;
        return c;
    }

    /// <summary>A guard of kind T with its agent, animator and a field of view child.</summary>
    public static T Guard<T>(Vector3 position, float viewAngle, float viewRadius, params Vector3[] steps) where T : Enemy
    {
        GameObject go = Piece(typeof(T).Name, position, "Enemy");
        go.AddComponent<NavMeshAgent>();
        go.AddComponent<Animator>();
        go.AddComponent<BoxCollider>();
        if (typeof(T) == typeof(Slammer)) Trigger<SphereCollider>(go, Vector3.one);
        // AddComponent runs Awake at once on an active object, so these private fields are written
        // after Awake but before Start.
        T guard = go.AddComponent<T>();
        Host.Set(guard, "steps", steps);
        Host.Set(guard, "pauseTime", 0.5f);
        Host.Set(guard, "moveSpeed", 2f);
        Host.Set(guard, "sprintSpeed", 4f);
        Host.Set(guard, "angularSpeed", 120f);
        Host.Set(guard, "waitAfterPlayerEntrance", 0.5f);
        Host.Set(guard, "TimeToRotateOnPlayerEntrance", 0.5f);
        Host.Set(guard, "lifeAreaRadius", 3f);
        Eyes(go, viewAngle, viewRadius);
        return guard;
    }

    public static FieldOfView Eyes(GameObject owner, float viewAngle, float viewRadius)
    {
        GameObject eyes = new GameObject("FOV");
        eyes.transform.SetParent(owner.transform, false);
        eyes.AddComponent<MeshFilter>();
        FieldOfView fov = eyes.AddComponent<FieldOfView>();
        fov.ViewAngle = viewAngle;
        fov.ViewRadius = viewRadius;
        fov.meshResolution = 1;
        return fov;
    }

    /// <summary>One field of what the guards and cameras sent to the player's enemy data.</summary>
    public static object EnemyData(int id, string field)
    {
        // Reads a boxed copy of the element; an id outside the array throws.
        object data = Host.Get<Array>(Player.GetAbility.GetComponent<Remains>(), "enemyData").GetValue(id);
        return data.GetType().GetField(field).GetValue(data);
    }

    public static T Camera<T>(Vector3 position, float yaw, float viewAngle, float viewRadius) where T : MonoBehaviour
    {
        GameObject go = Piece(typeof(T).Name, position);
        go.transform.eulerAngles = new Vector3(0, yaw, 0);
        Eyes(go, viewAngle, viewRadius);
        return go.AddComponent<T>();
    }
}

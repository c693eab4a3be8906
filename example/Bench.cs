// The Bench scene of the example program: an object for each test-bench script of the game, with
// what it looks up or is given.
using System;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

using brarano.utils;
using stick.ui;
using stick.utils;

namespace stick.example
{
    /// <summary>
    /// Registers the two post-processing shaders and the Bench scene.
    /// </summary>
    public static class Bench
    {
        public static void Register()
        {
            // Only these two shader names are registered. The scene looks up both, and it expects
            // "Hidden/Post FX/None" to be refused.
            Engine.RegisterShader("Hidden/Post FX/Blit");
            Engine.RegisterShader("Hidden/Post FX/Uber Shader");
            Engine.RegisterScene("Bench", Scene);
        }

        /// <summary>An object on the Enemy layer with a sphere collider and its own material.</summary>
        static GameObject Enemy(Transform parent, string name, Vector3 position, float radius)
        {
            GameObject go = Build.Node(parent, name, typeof(SphereCollider), typeof(MeshRenderer));
            go.layer = LayerMask.NameToLayer("Enemy");
            go.transform.position = position;
            go.GetComponent<SphereCollider>().radius = radius;
            // Each enemy gets its own material, named after the object, so show lists its floats
            // separately.
            go.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = name };
            return go;
        }

        static void Scene()
        {
            GameObject camera = Build.Node(null, "Main Camera", typeof(Camera));
            camera.tag = "MainCamera";
            Transform bench = Build.Node(null, "Bench").transform;

            // RayTest looks at its aim from above the ground, with an enemy above and one beside it.
            GameObject ground = Build.Node(bench, "ground", typeof(BoxCollider));
            ground.GetComponent<BoxCollider>().size = new Vector3(40, 1, 40);
            // A box 1 high centred at y = -0.5 has its top face at y = 0.
            ground.transform.position = new Vector3(0, -0.5f, 0);
            RayTest ray = Build.Node(bench, "ray_test").AddComponent<RayTest>();
            // The ray starts at (0, 5, 0). The aim, with radius 0.5, is level with it at x = 5.
            // enemy_near, with radius 0.3 at x = 0.8, spans x = 0.5 to 1.1, which lies between
            // them.
            ray.transform.position = new Vector3(0, 5, 0);
            ray._aim = Enemy(bench, "aim", new Vector3(5, 5, 0), 0.5f).transform;
            // At y = 12 with radius 1, this enemy is 7 units straight above the ray's start.
            Enemy(bench, "enemy_above", new Vector3(0, 12, 0), 1f);
            Enemy(bench, "enemy_near", new Vector3(0.8f, 5, 0), 0.3f);

            RotationTest rotation = Build.Node(bench, "rotation_test").AddComponent<RotationTest>();
            rotation._aim = Build.Node(bench, "rotation_aim").transform;
            // (3, 0, 4) is 5 units from the origin.
            rotation._aim.position = new Vector3(3, 0, 4);

            GameObject wheel = Build.Node(bench, "wheel", typeof(Rigidbody), typeof(MeshRenderer));
            // This is the Uber shader registered in Register.
            wheel.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Hidden/Post FX/Uber Shader")) { name = "motion_vectors" };
            ExampleWheelController controller = wheel.AddComponent<ExampleWheelController>();
            controller.acceleration = 10;
            controller.motionVectorRenderer = wheel.GetComponent<MeshRenderer>();

            Build.Node(bench, "fps", typeof(ShowFPS));

            Transform canvas = Build.Ui(null, "Canvas", 1280, 720).transform;
            Transform screen = Build.Ui(canvas, "test_screen", 600, 400).transform;
            foreach (string button in new[] { "btn_insert", "btn_remove", "btn_display" })
                Build.Button(screen, button);
            // The type is named in full because of its lowercase name, test.
            stick.test.test test = screen.gameObject.AddComponent<stick.test.test>();
            test.input_row = Build.Ui(screen, "input_row", 100, 40, typeof(InputField)).GetComponent<InputField>();
            test.input_col = Build.Ui(screen, "input_col", 100, 40, typeof(InputField)).GetComponent<InputField>();
            test.dropdown_type = Build.Ui(screen, "dropdown_type", 200, 40, typeof(Dropdown)).GetComponent<Dropdown>();

            Build.Ui(canvas, "background", 1280, 720, typeof(SmoothMove));
            Build.Ui(canvas, "rocker", 200, 200, typeof(Image), typeof(Rocker));
            Transform clouds = Build.Ui(canvas, "clouds", 1280, 200).transform;
            Build.Ui(clouds, "cloud_0", 80, 40, typeof(Image));
            Build.Ui(clouds, "cloud_1", 80, 40, typeof(Image));
            clouds.gameObject.AddComponent<CloudEffect>();

            // MaterialFactory is a plain class: one material asked for twice, another once, an
            // unknown shader, then dispose.
            var factory = new MaterialFactory();
            Material blit = factory.Get("Hidden/Post FX/Blit");
            // This comparison shows whether a second Get of the same name returns the same
            // material.
            Debug.Log("MaterialFactory: " + blit.name + ", same again: " + (blit == factory.Get("Hidden/Post FX/Blit")) + ", " + factory.Get("Hidden/Post FX/Uber Shader").name);
            try
            {
                factory.Get("Hidden/Post FX/None");
            }
            catch (ArgumentException e)
            {
                Debug.Log("MaterialFactory: " + e.Message);
            }
            // Dispose comes after every Get.
            factory.Dispose();
        }
    }
}

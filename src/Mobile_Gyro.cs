using UnityEngine;
using UnityEngine.UI;


#pragma warning restore 0618

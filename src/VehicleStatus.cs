using UnityEngine;


#pragma warning restore 0618
#pragma warning restore 0649

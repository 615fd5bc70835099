
/*
 * A one-shot splitter that destroys itself after its first cut, or once 0.1 seconds have passed,
 * whichever comes first.
 */
namespace MeshSplitting.Splitters
{
    using System;
    using UnityEngine;
    using MeshSplitting.Splitables;

    [AddComponentMenu("Mesh Splitting/Splitter Single Cut")]
    public class SplitterSingleCut : Splitter
    {
        bool _hasCut;
        float _time = 0.1f;

        protected override void SplitObject(ISplitable splitable, GameObject go)
        {
            splitable.Split(_transform);
            _hasCut = true;
        }

        protected virtual void Update()
        {
            _time -= Time.deltaTime;
            // The countdown runs whether or not anything was cut.
            if (_hasCut || _time <= 0)
                Destroy(gameObject);
        }
    }
}

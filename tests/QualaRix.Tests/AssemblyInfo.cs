// Many tests drive components with timers (sandbox loops, refresh intervals, autoplay); running the classes one after
// another keeps those timers from starving each other on a small machine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

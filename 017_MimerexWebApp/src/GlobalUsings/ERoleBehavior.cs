// 017's group and person models name the role behaviours by these two names.
global using ERoleBehavior = Mimerex.API.Common.Model.Database.RoleBehavior.BehaviorId;

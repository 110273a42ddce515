// 017's group and person models name the role behaviours by these two names.
global using RoleBehaviorId = Mimerex.API.Common.Model.Database.RoleBehavior.RoleBehaviorId;

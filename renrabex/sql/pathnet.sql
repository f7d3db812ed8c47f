-- pathnet: the pathology database, only the tables and columns the program uses.
create table T_jcxx (
    F_blh varchar(20) not null primary key,
    F_blk varchar(20) default '',
    F_brbh varchar(30) default '',
    F_zyh varchar(30) default '',
    F_SFZH varchar(18) default '',
    F_xm varchar(30) default '',
    F_xb varchar(4) default '',
    F_nl varchar(10) default '',
    F_brlb varchar(10) default '',
    F_sjks varchar(50) default '',
    F_sdrq varchar(20) default '',
    F_bgrq varchar(20) default '',
    F_bgys varchar(50) default '',
    F_shys varchar(50) default '',
    F_bgzt varchar(10) default '',
    F_spare5 varchar(20) default '',
    F_sfdy varchar(4) default '',
    F_yl7 varchar(1000) default ''
);
create table T_bcbg (
    F_blh varchar(20) not null,
    F_bc_bgxh varchar(10) not null,
    F_bc_bgzt varchar(10) default '',
    F_bc_bgrq varchar(20) default '',
    F_bc_bgys varchar(50) default '',
    F_bc_shys varchar(50) default '',
    F_bc_spare5 varchar(20) default '',
    F_bc_dyzt varchar(4) default '',
    primary key (F_blh, F_bc_bgxh)
);
create table T_SZ (
    F_XL varchar(50) not null primary key,
    F_SZZ varchar(200) default ''
);
create table T_bghj (
    F_blh varchar(20),
    F_rq varchar(20),
    F_czy varchar(50),
    F_wz varchar(50),
    F_dz varchar(20),
    F_nr varchar(200),
    F_exemc varchar(50),
    F_ctmc varchar(50)
);
-- 临床打印次数上限, 审核后多少小时才允许临床打印
insert into T_SZ (F_XL, F_SZZ) values ('lcdycs', '3');
insert into T_SZ (F_XL, F_SZZ) values ('lcdyyssj', '24');

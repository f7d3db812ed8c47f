-- pathnet_ca: the print counts of each signed report (bglx CG or BC, bgxh the report number).
create table T_CAXX (
    BLh varchar(20) not null,
    bglx varchar(4) not null,
    bgxh varchar(10) not null,
    ydycs int default 0,
    primary key (BLh, bglx, bgxh)
);

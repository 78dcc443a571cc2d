create table Category (
    Id int not null primary key,
    Name nvarchar(255),
    ParentCategory_id int null references Category (Id)
);
